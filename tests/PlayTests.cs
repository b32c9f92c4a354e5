/*
 * Runs the play command end to end on a signed-in MainViewModel and inspects what it leaves
 * behind: the launch record in GameDir, the status texts, the log, and the cape copied into the
 * game folder. The signed-out and cancel cases check that nothing gets launched.
 */
using EliteClient.Launcher.Services;
using Xunit;

namespace EliteClient.Launcher.Tests;

public class PlayTests : LauncherTest
{
    /// <summary>
    /// Holds the command line of the last launch, which the asserts search for arguments.
    /// </summary>
    private static readonly string LaunchRecord = Path.Combine(GameDir, "standin-launch.txt");

    [Fact]
    public async Task PlayStartsTheGameWithTheSessionAndRam()
    {
        var main = await AccountTests.SignedIn();
        // Ram is in GB, so 2 must appear as -Xmx2048m.
        main.SettingsService.Settings.Ram = 2;

        await main.Play.PlayCommand.ExecuteAsync(null);

        var launch = File.ReadAllText(LaunchRecord);
        Assert.Contains("-Xmx2048m", launch);
        // The trailing space ensures the plain version was started, not the OptifineVersion one.
        Assert.Contains("--username Steve --version 1.8.9 ", launch);
        Assert.Contains("--accessToken " + main.Play.Session!.AccessToken, launch);
        Assert.Equal("Minecraft was closed.", main.Play.StatusMessage);
        Assert.False(main.Play.IsLaunching);
        // The crash report carries the launcher's last log lines.
        Assert.Contains("[LAUNCH] Game exited with code 0", LogService.GetRecentLog());
    }

    [Fact]
    public async Task OptifineLaunchReportsItAndStartsTheOptifineVersion()
    {
        var main = await AccountTests.SignedIn();
        var statuses = new List<string>();
        // Records every StatusMessage change in order, to prove the preparing text comes between
        // the start and close texts.
        main.Play.PropertyChanged += (_, e) => { if (e.PropertyName == "StatusMessage") statuses.Add(main.Play.StatusMessage); };
        main.Play.UseOptifine = true;

        await main.Play.PlayCommand.ExecuteAsync(null);

        Assert.Equal(["Starting...", "Preparing OptiFine...", "Minecraft was closed."], statuses);
        var launch = File.ReadAllText(LaunchRecord);
        Assert.Contains("--version 1.8.9-OptiFine_HD_U_M5", launch);
        Assert.Contains("--tweakClass optifine.OptiFineTweaker", launch);
    }

    [Fact]
    public async Task GameThatFailsShowsItsExitCode()
    {
        var main = await AccountTests.SignedIn();
        // An installed version whose main class is not there: java exits with 1.
        var version = Directory.CreateDirectory(Path.Combine(GameDir, "versions", "1.8.9")).FullName;
        File.WriteAllText(Path.Combine(version, "1.8.9.json"), """{"mainClass": "Missing", "minecraftArguments": ""}""");

        await main.Play.PlayCommand.ExecuteAsync(null);

        // The nonzero exit code is placed into the error text.
        Assert.Equal("Minecraft exited with code 1.", main.Play.StatusMessage);
    }

    [Fact]
    public async Task PlayWhileSignedOutOpensTheAccountPage()
    {
        var main = new Launcher.ViewModels.MainViewModel();

        await main.Play.PlayCommand.ExecuteAsync(null);

        Assert.Same(main.Account, main.CurrentPage);
        // No game folder means nothing was synced or installed.
        Assert.False(Directory.Exists(GameDir));
    }

    [Fact]
    public async Task CancelStopsTheRunningGame()
    {
        var main = await AccountTests.SignedIn();

        // Not awaited, so the launch is still running when Cancel is sent.
        var play = main.Play.PlayCommand.ExecuteAsync(null);
        Assert.True(main.Play.IsLaunching);
        main.Play.CancelCommand.Execute(null);
        await play;

        Assert.False(main.Play.IsLaunching);
        // A cancel ends with an empty status, not an error, and leaves no launch record.
        Assert.Equal("", main.Play.StatusMessage);
        Assert.False(File.Exists(LaunchRecord));
    }

    [Fact]
    public async Task SelectedCapeGoesToTheGameAndIsRemovedWithoutOne()
    {
        var main = await AccountTests.SignedIn();
        var cape = new CapeService(main.SettingsService).SaveCape(CapesTests.Png(64, 32), "red");
        var gameCape = Path.Combine(GameDir, "EliteClient", "cape.png");

        await main.Play.PlayCommand.ExecuteAsync(null);
        // Play syncs the selected cape byte for byte into the game folder before launching.
        Assert.Equal(File.ReadAllBytes(cape), File.ReadAllBytes(gameCape));

        main.SettingsService.Settings.SelectedCapePath = null;
        // Sync with no cape selected removes the copied cape.
        new CapeSyncService(main.SettingsService).Sync();
        Assert.False(File.Exists(gameCape));
    }
}
