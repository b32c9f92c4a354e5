/*
 * Runs the launcher as a single instance, using a named system mutex that is held for the life of
 * the process and let go in OnExit. At startup it loads the settings, applies the saved language
 * and then checks for a launcher update. If the user accepts the update, it downloads with a
 * progress window and shuts down once a self-update relaunch is scheduled. Any exception in the
 * update path is logged, and startup then continues normally.
 */
using System;
using System.Threading;
using System.Windows;
using EliteClient.Launcher.Services;
using EliteClient.Launcher.Views;

namespace EliteClient.Launcher;

public partial class App : Application
{
    private const string SingleInstanceMutexName = "EliteClient.Launcher.SingleInstance";
    private Mutex? _singleInstanceMutex;

    protected override async void OnStartup(StartupEventArgs e)
    {
        // This asks for initial ownership; createdNew is false when another process already
        // created a mutex with this name, which means an instance is already running.
        _singleInstanceMutex = new Mutex(true, SingleInstanceMutexName, out bool createdNew);

        if (!createdNew)
        {
            MessageBox.Show(
                "Der Launcher laeuft bereits.",
                "Elite Client",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            Shutdown();
            return;
        }

        var settingsService = new SettingsService();
        settingsService.Load();

        // The language is applied before the update check, so it is set before every window this
        // method opens.
        LocalizationService.Instance.SetLanguage(settingsService.Settings.Language);

        try
        {
            var launcherUpdater = new LauncherUpdateService();
            var updateCheck = await launcherUpdater.CheckForUpdateAsync();

            if (updateCheck.UpdateAvailable)
            {
                // A missing version is shown as placeholder text instead of a blank in the prompt.
                string localVersion = string.IsNullOrWhiteSpace(updateCheck.LocalVersion)
                    ? "unbekannt"
                    : updateCheck.LocalVersion;
                string serverVersion = string.IsNullOrWhiteSpace(updateCheck.ServerVersion)
                    ? "unbekannt"
                    : updateCheck.ServerVersion;

                var prompt = new UpdatePromptWindow(localVersion, serverVersion);
                prompt.ShowDialog();

                if (prompt.Accepted)
                {
                    var progressWindow = new UpdateProgressWindow();
                    void OnProgress(int percent, string message)
                    {
                        // Progress callbacks may arrive off the UI thread, so updates to the
                        // window are marshalled through the dispatcher.
                        Dispatcher.Invoke(() => progressWindow.SetProgress(percent, message));
                    }

                    launcherUpdater.OnDownloadProgress += OnProgress;
                    progressWindow.Show();

                    bool startedSelfUpdate;
                    try
                    {
                        startedSelfUpdate = await launcherUpdater.DownloadAndScheduleRelaunchAsync(updateCheck);
                    }
                    finally
                    {
                        // This runs even when the download throws, so the handler is detached and
                        // the window closed before the outer catch logs the error.
                        launcherUpdater.OnDownloadProgress -= OnProgress;
                        progressWindow.Close();
                    }

                    if (startedSelfUpdate)
                    {
                        // Exits this instance once the relaunch is scheduled; a false result falls
                        // through to the failure message and normal startup.
                        Shutdown();
                        return;
                    }

                    var failed = new UpdateInfoWindow("Das Update konnte nicht installiert werden. Bitte versuche es spaeter erneut.");
                    failed.ShowDialog();
                }
            }
        }
        catch (Exception ex)
        {
            LogService.Log($"[LAUNCHER] Update-Check fehlgeschlagen: {ex.Message}");
        }

        // Reached unless an earlier Shutdown returned; since the method is async void, this runs
        // only after the awaited update work finishes.
        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try
        {
            _singleInstanceMutex?.ReleaseMutex();
        }
        catch
        {
            // Ignore release failures during shutdown.
        }
        finally
        {
            // Disposes and clears the handle even when the release failed.
            _singleInstanceMutex?.Dispose();
            _singleInstanceMutex = null;
        }

        base.OnExit(e);
    }
}
