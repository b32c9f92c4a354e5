using System.Runtime.CompilerServices;
using EliteClient.Launcher.Services;
using Xunit;

// The tests share the settings files and the LocalizationService singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EliteClient.Launcher.Tests;

internal static class UserFolders
{
    /// <summary>Runs before anything reads the user folders, so no test touches the real ones.</summary>
    [ModuleInitializer]
    internal static void PointAtTempFolder()
    {
        var home = Directory.CreateTempSubdirectory("elite-launcher-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        Environment.SetEnvironmentVariable("APPDATA", home);
    }
}

/// <summary>Each test starts as a fresh install: no settings, account, capes or game folder.</summary>
public abstract class LauncherTest
{
    protected static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    protected static readonly string LauncherDir = Path.Combine(AppData, "EliteClient");
    protected static readonly string GameDir = Path.Combine(AppData, ".minecraft");

    protected LauncherTest()
    {
        foreach (var dir in new[] { LauncherDir, GameDir })
            if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true);
        // The log goes on into the same folder.
        Directory.CreateDirectory(LauncherDir);
        Environment.SetEnvironmentVariable("ELITE_STANDIN_ACCOUNT", null);
        LocalizationService.Instance.SetLanguage("en");
    }

    protected static string L(string key) => LocalizationService.Instance[key];
}
