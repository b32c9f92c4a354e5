/*
 * Checks sign-in, restoring the session at start, sign-out, and the cases without an account, all
 * through MainViewModel and the files under LauncherDir. SignedIn is shared with other test
 * classes as the way to reach a signed-in state.
 */
using EliteClient.Launcher.Services;
using EliteClient.Launcher.ViewModels;
using Xunit;

namespace EliteClient.Launcher.Tests;

public class AccountTests : LauncherTest
{
    private static readonly string AccountFile = Path.Combine(LauncherDir, "accounts.json");

    internal static async Task<MainViewModel> SignedIn(string name = "Steve")
    {
        // The variable is set only around the login and cleared afterwards, so view models built
        // later in a test depend on what that login saved.
        Environment.SetEnvironmentVariable("ELITE_STANDIN_ACCOUNT", name);
        var main = new MainViewModel();
        await main.Account.LoginCommand.ExecuteAsync(null);
        Environment.SetEnvironmentVariable("ELITE_STANDIN_ACCOUNT", null);
        return main;
    }

    [Fact]
    public async Task SignInShowsTheNameOnBothPagesAndSavesIt()
    {
        var main = await SignedIn();

        Assert.Equal("Logged in as Steve", main.Account.LoggedInAsText);
        Assert.Equal("Signed in as Steve", main.Play.AuthStatus);
        Assert.Equal("Successfully signed in as Steve!", main.Account.StatusMessage);
        Assert.True(main.Play.IsLoggedIn);
        var saved = new SettingsService();
        saved.Load();
        // A fresh SettingsService reads the values, which proves they reached the disk and not
        // just memory.
        Assert.Equal((true, "Steve"), (saved.Settings.LoggedIn, saved.Settings.Username));
    }

    [Fact]
    public async Task StartRestoresTheSavedSessionSilently()
    {
        var first = await SignedIn();

        var main = new MainViewModel();
        await main.InitializeAsync();

        Assert.True(main.Account.IsLoggedIn);
        Assert.Equal("Signed in as Steve", main.Play.AuthStatus);
        // Equal access tokens show that the saved session was restored rather than a new one
        // created.
        Assert.Equal(first.Play.Session!.AccessToken, main.Play.Session!.AccessToken);
        // PLAY means initialization has finished and the loading label is gone.
        Assert.Equal("PLAY", main.Play.PlayButtonText);
    }

    [Fact]
    public async Task SignOutClearsPagesSettingsAndAccount()
    {
        var main = await SignedIn();

        await main.Account.LogoutCommand.ExecuteAsync(null);

        Assert.False(main.Account.IsLoggedIn);
        Assert.Equal("", main.Account.LoggedInAsText);
        Assert.Equal("Not signed in", main.Play.AuthStatus);
        Assert.Null(main.Play.Session);
        Assert.False(File.Exists(AccountFile));
        var restarted = new MainViewModel();
        // Checked before InitializeAsync, because the constructor alone already loads the cleared
        // settings.
        Assert.Equal((false, null), (restarted.SettingsService.Settings.LoggedIn, restarted.SettingsService.Settings.Username));
        await restarted.InitializeAsync();
        Assert.False(restarted.Play.IsLoggedIn);
    }

    [Fact]
    public async Task SignInWithoutAccountIsCancelled()
    {
        var main = new MainViewModel();
        await main.Account.LoginCommand.ExecuteAsync(null);

        Assert.Equal("Sign-in cancelled.", main.Account.StatusMessage);
        Assert.False(main.Account.IsLoggedIn);
        Assert.False(main.Account.IsLoggingIn);
        Assert.Equal("🔗  Sign in with Microsoft", main.Account.LoginButtonText);
        Assert.False(new MainViewModel().SettingsService.Settings.LoggedIn);
    }

    [Fact]
    public async Task SavedLoginWithoutAccountIsClearedAtStart()
    {
        // These settings claim a login that has no account behind it.
        var stale = new SettingsService();
        stale.Settings.LoggedIn = true;
        stale.Settings.Username = "Gone";
        stale.Save();

        var main = new MainViewModel();
        await main.InitializeAsync();

        Assert.False(main.Account.IsLoggedIn);
        // Both saved values are reset, not just the page state.
        Assert.Equal((false, null), (main.SettingsService.Settings.LoggedIn, main.SettingsService.Settings.Username));
    }
}
