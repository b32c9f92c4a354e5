/*
 * Launches the game through CmlLib. It first syncs the selected cape into the game folder, then
 * lets CmlLib install and build the process for either the plain profile or the OptifineVersion
 * profile. It starts that process and waits for it to exit, honouring cancellation. Status text is
 * sent only in the OptifineVersion case, and every step is written to LogService.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CmlLib.Core;
using CmlLib.Core.Auth;

namespace EliteClient.Launcher.Services;

public class MinecraftLaunchService
{
    /// <summary>
    /// The game folder, where LogService also reads the agent log.
    /// </summary>
    public static readonly string GameDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        ".minecraft");

    private const string GameVersion = "1.8.9";
    private const string OptifineVersion = "1.8.9-OptiFine_HD_U_M5";

    private readonly SettingsService _settingsService;
    private readonly CapeSyncService _capeSync;

    public MinecraftLaunchService(SettingsService settingsService, CapeSyncService capeSync)
    {
        _settingsService = settingsService;
        _capeSync = capeSync;
    }

    /// <summary>
    /// Returns the game's exit code. A cancel kills the game and throws OperationCanceledException.
    /// </summary>
    public async Task<int> LaunchAsync(MSession session, bool useOptifine, Action<string> onStatus, CancellationToken ct)
    {
        // Runs before launch so the game folder already holds the current cape.
        _capeSync.Sync();

        var version = GameVersion;
        if (useOptifine)
        {
            onStatus(LocalizationService.Instance["play.status.preparingOptifine"]);
            version = OptifineVersion;
        }

        var launcher = new MinecraftLauncher(new MinecraftPath(GameDir));
        // Ram is stored in GB, so a setting of 2 becomes 2048 MB. The token is not passed here, so
        // a cancel during install is only noticed at the wait below.
        using var process = await launcher.InstallAndBuildProcessAsync(version, new MLaunchOption
        {
            Session = session,
            MaximumRamMb = _settingsService.Settings.Ram * 1024,
        });

        process.Start();
        LogService.Log($"[LAUNCH] Started {version} as {session.Username} (PID {process.Id})");
        try
        {
            await process.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            // Kills the whole process tree so no child of the game survives, then rethrows so the
            // caller treats it as a cancel.
            process.Kill(entireProcessTree: true);
            LogService.Log("[LAUNCH] Cancelled, game stopped");
            throw;
        }

        LogService.Log($"[LAUNCH] Game exited with code {process.ExitCode}");
        return process.ExitCode;
    }
}
