// Stand-in for CmlLib's Microsoft sign-in; Microsoft's sign-in service is not rebuilt. Authenticate
// signs in, with no network, as the name in the environment variable ELITE_STANDIN_ACCOUNT; without
// it the sign-in ends as cancelled, as when a user closes the Microsoft window.
using System.Security.Cryptography;
using CmlLib.Core.Auth.Microsoft.Sessions;
using XboxAuthNet.Game;

namespace CmlLib.Core.Auth.Microsoft;

public class JELoginHandlerBuilder
{
    private string _accountPath = "";

    public JELoginHandlerBuilder WithAccountManager(string path)
    {
        _accountPath = path;
        return this;
    }

    public JELoginHandler Build() => new(new JsonAccountManager(_accountPath));
}

public class JELoginHandler
{
    internal JELoginHandler(JsonAccountManager accountManager) => AccountManager = accountManager;

    public JsonAccountManager AccountManager { get; }

    public Task<MSession> Authenticate()
    {
        var name = Environment.GetEnvironmentVariable("ELITE_STANDIN_ACCOUNT");
        if (string.IsNullOrWhiteSpace(name))
            throw new OperationCanceledException("Sign-in cancelled");

        var session = new MSession
        {
            Username = name,
            UUID = Guid.NewGuid().ToString("N"),
            AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
        };
        AccountManager.Save(session);
        return Task.FromResult(session);
    }

    public Task<MSession?> AuthenticateSilently(JEGameAccount account) => Task.FromResult<MSession?>(account.Session);

    public Task Signout(JEGameAccount account)
    {
        AccountManager.Remove();
        return Task.CompletedTask;
    }
}
