/*
 * Runs the update service against a python3 http.server that is started on a free loopback port
 * for each test and killed in Dispose. The update-server folder serves a manifest with version
 * 1.1.0 and the exe it points to. Other tests write their own manifest or use an address that
 * nothing serves.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using EliteClient.Launcher.Services;
using Xunit;

namespace EliteClient.Launcher.Tests;

public class UpdateTests : LauncherTest, IDisposable
{
    private static readonly string UpdateServerFiles = Path.Combine(AppContext.BaseDirectory, "update-server");
    private readonly List<Process> _servers = new();

    public void Dispose()
    {
        foreach (var server in _servers) server.Kill();
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port, and the listener is stopped again so the server
        // can bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Serves the folder on a free loopback port and returns its address.</summary>
    private string Serve(string folder)
    {
        var port = FreePort();
        _servers.Add(Process.Start("python3", ["-m", "http.server", "--bind", "127.0.0.1", "--directory", folder, port.ToString()]));
        // Tries to connect up to 100 times, 50 ms apart, about 5 seconds in all, and returns the
        // address as soon as one attempt succeeds.
        for (var tries = 0; tries < 100; tries++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return $"http://127.0.0.1:{port}/";
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }

        throw new TimeoutException("The update server did not start.");
    }

    private static LauncherUpdateService UpdaterFor(string updateUrl)
    {
        var settings = new SettingsService();
        settings.Settings.UpdateUrl = updateUrl;
        // Saved before the service is created, because the service loads its settings only in its
        // constructor.
        settings.Save();
        return new LauncherUpdateService();
    }

    [Fact]
    public async Task HigherServerVersionIsAnUpdate()
    {
        var server = Serve(UpdateServerFiles);

        var check = await UpdaterFor(server + "version.json").CheckForUpdateAsync();

        Assert.True(check.UpdateAvailable);
        Assert.Equal(("1.0.0", "1.1.0"), (check.LocalVersion, check.ServerVersion));
        // The relative url in the manifest resolves to a file next to version.json.
        Assert.Equal(server + "EliteClient.Launcher.exe", check.DownloadUrl);
    }

    [Fact]
    public async Task SameServerVersionIsNoUpdate()
    {
        var folder = Directory.CreateTempSubdirectory("elite-update-").FullName;
        // The same three-part version as the local 1.0.0 must not count as newer.
        File.WriteAllText(Path.Combine(folder, "version.json"), """{"version": "1.0.0", "url": "EliteClient.Launcher.exe"}""");

        var check = await UpdaterFor(Serve(folder) + "version.json").CheckForUpdateAsync();

        Assert.False(check.UpdateAvailable);
    }

    [Fact]
    public async Task DownloadReportsProgressAndKeepsTheServedBytes()
    {
        var updater = UpdaterFor(Serve(UpdateServerFiles) + "version.json");
        var check = await updater.CheckForUpdateAsync();
        var progress = new List<int>();
        updater.OnDownloadProgress += (percent, _) => progress.Add(percent);

        // The relaunch script runs in cmd.exe, which this machine does not have: the download is done
        // by then.
        await Assert.ThrowsAsync<Win32Exception>(() => updater.DownloadAndScheduleRelaunchAsync(check));

        // The last progress value is 100, and the temp file holds exactly the served bytes.
        Assert.Equal(100, progress.Last());
        Assert.Equal(
            File.ReadAllBytes(Path.Combine(UpdateServerFiles, "EliteClient.Launcher.exe")),
            File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "EliteClient.Launcher.update.exe")));
    }

    [Fact]
    public async Task ManifestThatCannotBeFetchedThrows()
    {
        // Nothing listens on the fresh port, so the request fails; an empty url cannot even form a
        // Uri.
        await Assert.ThrowsAsync<HttpRequestException>(() => UpdaterFor($"http://127.0.0.1:{FreePort()}/version.json").CheckForUpdateAsync());
        await Assert.ThrowsAsync<UriFormatException>(() => UpdaterFor("").CheckForUpdateAsync());
    }
}
