/*
 * Checks a JSON manifest at the saved UpdateUrl for a newer launcher and, when asked, downloads it
 * and hands the file swap to a hidden cmd script. CheckForUpdateAsync compares the manifest
 * version with this assembly's version and resolves the download address. Its result is the input
 * of DownloadAndScheduleRelaunchAsync, which streams the file to a fixed temp path and raises
 * OnDownloadProgress as it goes. The script waits for this process id to disappear before it
 * copies, so after a true result the caller is expected to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace EliteClient.Launcher.Services;

public class UpdateCheckResult
{
    public bool UpdateAvailable { get; init; }
    public string? LocalVersion { get; init; }
    public string? ServerVersion { get; init; }
    public string? DownloadUrl { get; init; }
}

public class LauncherUpdateService
{
    /// <summary>
    /// Shared by every instance, so repeated checks reuse one client.
    /// </summary>
    private static readonly HttpClient Http = new();
    /// <summary>
    /// This is a separate settings instance, read only once in the constructor, so an UpdateUrl
    /// saved after construction is not seen.
    /// </summary>
    private readonly SettingsService _settingsService = new();

    /// <summary>Percent (0..100) and a short text.</summary>
    public event Action<int, string>? OnDownloadProgress;

    public LauncherUpdateService()
    {
        _settingsService.Load();
    }

    /// <summary>
    /// Reads the manifest {"version": "1.1.0", "url": "..."} at UpdateUrl; the url may be relative to
    /// the manifest. Any failure, an empty UpdateUrl among them, throws to the caller.
    /// </summary>
    public async Task<UpdateCheckResult> CheckForUpdateAsync()
    {
        var manifestUri = new Uri(_settingsService.Settings.UpdateUrl);
        var manifest = await Http.GetFromJsonAsync<UpdateManifest>(manifestUri)
            ?? throw new InvalidDataException("Leeres Update-Manifest");

        var local = typeof(LauncherUpdateService).Assembly.GetName().Version!;
        return new UpdateCheckResult
        {
            UpdateAvailable = Version.Parse(manifest.Version) > local,
            LocalVersion = local.ToString(3),
            ServerVersion = manifest.Version,
            DownloadUrl = new Uri(manifestUri, manifest.Url).ToString(),
        };
    }

    /// <summary>
    /// Downloads the new launcher, then starts a hidden script that waits for this process to end,
    /// copies the download over this exe and starts it. False when nothing usable came down.
    /// </summary>
    public async Task<bool> DownloadAndScheduleRelaunchAsync(UpdateCheckResult update)
    {
        var exePath = Environment.ProcessPath;
        // Without a known exe path or a download address there is nothing to replace, so no
        // request is made.
        if (string.IsNullOrEmpty(exePath) || string.IsNullOrEmpty(update.DownloadUrl)) return false;

        var downloadPath = Path.Combine(Path.GetTempPath(), "EliteClient.Launcher.update.exe");
        // Completing on the headers lets the body be streamed in chunks instead of buffered whole,
        // which is what makes progress reporting possible.
        using (var response = await Http.GetAsync(update.DownloadUrl, HttpCompletionOption.ResponseHeadersRead))
        {
            response.EnsureSuccessStatusCode();
            // A missing Content-Length becomes 0, and then no progress is raised at all.
            var total = response.Content.Headers.ContentLength ?? 0;
            await using var source = await response.Content.ReadAsStreamAsync();
            // File.Create truncates any earlier download left at this fixed path.
            await using var target = File.Create(downloadPath);
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                received += read;
                // The percent is an integer: 40960 of 81920 bytes gives 50 and the text 40 / 80
                // KB. It reaches 100 only once every announced byte has arrived.
                if (total > 0)
                    OnDownloadProgress?.Invoke((int)(received * 100 / total), $"{received / 1024} / {total / 1024} KB");
            }
        }

        // The using block above has already closed the file, so its length is final here; an empty
        // body returns false and writes no script.
        if (new FileInfo(downloadPath).Length == 0) return false;

        var scriptPath = Path.Combine(Path.GetTempPath(), "EliteClient.Launcher.update.cmd");
        var pid = Environment.ProcessId;
        // The script polls tasklist once a second for as long as this pid is listed. Only after
        // that does it copy over exePath, since a running exe cannot be overwritten, and then
        // start the new exe.
        File.WriteAllText(scriptPath,
            "@echo off\r\n" +
            ":wait\r\n" +
            $"tasklist /FI \"PID eq {pid}\" | find \"{pid}\" >nul && (timeout /t 1 /nobreak >nul & goto wait)\r\n" +
            $"copy /y \"{downloadPath}\" \"{exePath}\" >nul\r\n" +
            $"start \"\" \"{exePath}\"\r\n");
        // The script is started hidden and not awaited, so the method returns true at once; a
        // failure to start cmd.exe surfaces as an exception from Process.Start.
        Process.Start(new ProcessStartInfo("cmd.exe", $"/c \"{scriptPath}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
        });
        return true;
    }

    /// <summary>
    /// Bound from the manifest JSON through its constructor; the web defaults of GetFromJsonAsync
    /// match the lowercase keys.
    /// </summary>
    private record UpdateManifest(string Version, string Url);
}
