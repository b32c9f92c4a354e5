/*
 * Checks that saved settings take effect and persist. This covers the language across all pages,
 * RAM clamped to installed memory, export and import limited to language and RAM, defaults kept on
 * a broken file, and the order in which Java is looked up. Each restart is simulated by building a
 * new MainViewModel or SettingsService over the same file.
 */
using EliteClient.Launcher.Services;
using EliteClient.Launcher.ViewModels;
using Xunit;

namespace EliteClient.Launcher.Tests;

public class SettingsTests : LauncherTest
{
    [Fact]
    public void SavedLanguageSwitchesEveryPageAndSurvivesRestart()
    {
        var main = new MainViewModel();
        main.Settings.Language = "de";
        // Not awaited: the command only waits to hide its banner after saving.
        main.Settings.SaveSettingsCommand.Execute(null);
        // Saving switches the shared language at once, so pages that were already built update
        // too.
        Assert.Equal("Spielen", L("nav.play"));
        Assert.Equal("LÄDT...", main.Play.PlayButtonText);
        Assert.Equal("Zeigt die aktuelle FPS-Anzahl an", main.Mods.Mods[0].Description);

        var restarted = new MainViewModel();
        // A new view model reads the saved language back.
        Assert.Equal("de", restarted.Settings.Language);
        restarted.Settings.Language = "en";
        restarted.Settings.SaveSettingsCommand.Execute(null);
        // main was built earlier and still shows English again, because the language is shared by
        // every view model.
        Assert.Equal("LOADING...", main.Play.PlayButtonText);
        Assert.Equal("Shows the current FPS", restarted.Mods.Mods[0].Description);
        Assert.Equal("en", new MainViewModel().Settings.Language);
    }

    [Fact]
    public void RamStaysWithinInstalledMemory()
    {
        var service = new SettingsService();
        // 100000 GB exceeds the installed memory, so the value must be clamped on load.
        service.Settings.Ram = 100000;
        service.Save();

        var settings = new MainViewModel().Settings;
        Assert.Equal(service.GetSystemRamGb(), settings.Ram);
        // The clamped value is written back at once.
        Assert.Equal(settings.Ram, new MainViewModel().SettingsService.Settings.Ram);
        settings.Ram = 0;
        // 0 is raised to the minimum of 1 GB.
        Assert.Equal(1, settings.Ram);
    }

    [Fact]
    public void ExportSharesOnlyLanguageAndRamAndImportTakesThem()
    {
        var friend = new SettingsService();
        friend.Settings.Language = "en";
        friend.Settings.Ram = 3;
        friend.Settings.Username = "Friend";
        friend.Settings.SelectedCapePath = "/capes/red.png";
        var file = Path.Combine(Path.GetTempPath(), "elite-export-test.json");
        friend.ExportTo(file);
        // The username and the cape path must not appear in the export.
        Assert.DoesNotContain("Friend", File.ReadAllText(file));
        Assert.DoesNotContain("red.png", File.ReadAllText(file));

        var mine = new SettingsService();
        mine.Settings.Username = "Me";
        mine.ImportFrom(file);
        var reloaded = new SettingsService();
        reloaded.Load();
        // Import takes the language and RAM and saves them, while this side's own username stays.
        Assert.Equal(("en", 3, "Me"), (reloaded.Settings.Language, reloaded.Settings.Ram, reloaded.Settings.Username));
    }

    [Fact]
    public void ImportOfAFileThatIsNotSettingsChangesNothing()
    {
        var service = new SettingsService();
        service.Settings.Ram = 2;
        service.Save();
        var file = Path.Combine(Path.GetTempPath(), "elite-import-test.json");

        // Both malformed JSON and a JSON null are refused with an exception, and the values stay
        // unchanged.
        foreach (var content in new[] { "not json", "null" })
        {
            File.WriteAllText(file, content);
            Assert.ThrowsAny<Exception>(() => service.ImportFrom(file));
            // de is the default language, as the next test shows.
            Assert.Equal(("de", 2), (service.Settings.Language, service.Settings.Ram));
        }
    }

    [Fact]
    public void UnreadableSettingsFileLeavesTheDefaults()
    {
        File.WriteAllText(Path.Combine(LauncherDir, "settings.json"), "{ broken");
        var service = new SettingsService();
        service.Load();
        // The defaults are de and 4 GB.
        Assert.Equal(("de", 4), (service.Settings.Language, service.Settings.Ram));
    }

    [Fact]
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")] // the stand-in java is a shell script
    public async Task JavaStatusShowsJavaHomeFirstThenPathThenNotFound()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        var javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
        try
        {
            // A java under JAVA_HOME that only prints a version line.
            var fakeHome = Directory.CreateTempSubdirectory("elite-java-").FullName;
            Directory.CreateDirectory(Path.Combine(fakeHome, "bin"));
            var fakeJava = Path.Combine(fakeHome, "bin", "java");
            // The script prints its version line to stderr, and the status still shows 99.0.1, so
            // that is where the version is read from.
            File.WriteAllText(fakeJava, "#!/bin/sh\necho 'openjdk version \"99.0.1\" 2099-01-01' >&2\n");
            // Read and execute rights for the owner only, so the file can be run as a program.
            File.SetUnixFileMode(fakeJava, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("JAVA_HOME", fakeHome);

            var main = new MainViewModel();
            await main.InitializeAsync();
            Assert.Equal("Java 99.0.1", main.JavaStatus);

            // Without JAVA_HOME the lookup falls back to PATH, so any real java version on PATH
            // matches.
            Environment.SetEnvironmentVariable("JAVA_HOME", null);
            await main.RedetectJavaCommand.ExecuteAsync(null);
            Assert.True(main.JavaFound);
            Assert.Matches(@"^Java \d+[.\d]*$", main.JavaStatus);

            // An empty PATH leaves nothing to find.
            Environment.SetEnvironmentVariable("PATH", "");
            await main.RedetectJavaCommand.ExecuteAsync(null);
            Assert.False(main.JavaFound);
            Assert.Equal("Java not found", main.JavaStatus);
        }
        finally
        {
            // Environment variables are process-wide, so they are restored even when an assert
            // fails.
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("JAVA_HOME", javaHome);
        }
    }
}
