// Stand-in for the account store of the Microsoft sign-in library: one account, kept as JSON in the
// file given to JELoginHandlerBuilder.WithAccountManager.
using System.Text.Json;
using CmlLib.Core.Auth;
using CmlLib.Core.Auth.Microsoft.Sessions;

namespace XboxAuthNet.Game;

public class JsonAccountManager
{
    private readonly string _path;

    internal JsonAccountManager(string path) => _path = path;

    public JEGameAccount? GetDefaultAccount() =>
        File.Exists(_path) ? new JEGameAccount(JsonSerializer.Deserialize<MSession>(File.ReadAllText(_path))!) : null;

    internal void Save(MSession session)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(session));
    }

    internal void Remove() => File.Delete(_path);
}
