using System.IO;

namespace EliteClient.Launcher.Services;

/// <summary>
/// Hands the selected cape to the in-game cape mod, which reads .minecraft\EliteClient\cape.png.
/// </summary>
public class CapeSyncService
{
    private readonly SettingsService _settingsService;

    public CapeSyncService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public void Sync()
    {
        var target = Path.Combine(MinecraftLaunchService.GameDir, "EliteClient", "cape.png");
        var selected = _settingsService.Settings.SelectedCapePath;

        if (!string.IsNullOrEmpty(selected) && File.Exists(selected))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(selected, target, overwrite: true);
        }
        else if (File.Exists(target))
        {
            // No cape, or its file is gone: the game then shows none.
            File.Delete(target);
        }
    }
}
