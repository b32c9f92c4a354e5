using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace EliteClient.Launcher.Services;

public class LauncherSettings
{
    public string Language { get; set; } = "de";
    /// <summary>Memory for the game in GB.</summary>
    public int Ram { get; set; } = 4;
    public string? SelectedCapePath { get; set; }
    public List<string>? PendingCapeDeletes { get; set; }
    public string? Username { get; set; }
    public bool LoggedIn { get; set; }
    /// <summary>Address of the launcher's update manifest.</summary>
    public string UpdateUrl { get; set; } = "";
}

public class SettingsService
{
    private static readonly string SettingsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "EliteClient");

    private static readonly string SettingsPath = Path.Combine(SettingsDir, "settings.json");
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public LauncherSettings Settings { get; private set; } = new();

    /// <summary>
    /// A missing or unreadable file leaves the defaults.
    /// </summary>
    public void Load()
    {
        if (!File.Exists(SettingsPath)) return;
        try
        {
            Settings = ReadSettings(SettingsPath);
        }
        catch (Exception ex)
        {
            LogService.Log("[SETTINGS] Load failed: " + ex.Message);
        }
    }

    public void Save()
    {
        Directory.CreateDirectory(SettingsDir);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Settings, JsonOptions));
    }

    public string GetCapesFolder() => Directory.CreateDirectory(Path.Combine(SettingsDir, "capes")).FullName;

    /// <summary>
    /// Rounded, because the OS reports a little less than the installed modules.
    /// </summary>
    public int GetSystemRamGb() =>
        Math.Max(1, (int)Math.Round(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024.0 * 1024 * 1024)));

    /// <summary>
    /// Only what a friend may share: no login and no cape paths.
    /// </summary>
    public void ExportTo(string path)
    {
        var shared = new LauncherSettings { Language = Settings.Language, Ram = Settings.Ram };
        File.WriteAllText(path, JsonSerializer.Serialize(shared, JsonOptions));
    }

    public void ImportFrom(string path)
    {
        // Read in full before anything is taken, so a bad file changes nothing.
        var imported = ReadSettings(path);
        Settings.Language = imported.Language;
        Settings.Ram = imported.Ram;
        Save();
    }

    private static LauncherSettings ReadSettings(string path) =>
        JsonSerializer.Deserialize<LauncherSettings>(File.ReadAllText(path))
        ?? throw new InvalidDataException("Keine Einstellungen: " + path);
}
