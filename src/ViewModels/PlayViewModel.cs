/*
 * Backs the play page. Play either redirects to the account page or runs LaunchAsync with the
 * current Session and turns the outcome into StatusMessage. A CancellationTokenSource exists only
 * while a launch runs, so Cancel has an effect only then. PlayButtonText is derived from
 * IsInitializing and IsLaunching and is recomputed whenever either one changes or the language
 * switches.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CmlLib.Core.Auth;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EliteClient.Launcher.Services;

namespace EliteClient.Launcher.ViewModels;

public partial class PlayViewModel : ObservableObject
{
    private readonly MinecraftLaunchService _launcher;
    /// <summary>
    /// Non-null only between the start of Play and its finally block.
    /// </summary>
    private CancellationTokenSource? _launchCts;

    [ObservableProperty] private bool _isLoggedIn;
    [ObservableProperty] private string _authStatus = L("play.auth.notLoggedIn");
    [ObservableProperty] private bool _isInitializing = true;
    [ObservableProperty] private bool _isLaunching;
    [ObservableProperty] private bool _useOptifine;
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private string _playButtonText = "";

    /// <summary>Set by AccountViewModel on sign-in and restore, cleared on sign-out.</summary>
    public MSession? Session { get; set; }
    public Action? RequestNavigateToAccount { get; set; }

    /// <summary>
    /// RefreshPlayButtonText runs once here, and since IsInitializing starts true, the button first
    /// shows the loading text.
    /// </summary>
    public PlayViewModel(SettingsService settings, MinecraftLaunchService launcher)
    {
        _launcher = launcher;
        RefreshPlayButtonText();
        LocalizationService.Instance.LanguageChanged += (_, _) => RefreshPlayButtonText();
    }

    [RelayCommand]
    private async Task Play()
    {
        if (!IsLoggedIn || Session is null)
        {
            RequestNavigateToAccount?.Invoke();
            return;
        }

        IsLaunching = true;
        StatusMessage = L("play.status.starting");
        _launchCts = new CancellationTokenSource();
        try
        {
            // The status callback lets the launcher replace StatusMessage mid-launch. An exit code
            // of 1 shows the error text formatted with 1.
            var exitCode = await _launcher.LaunchAsync(Session, UseOptifine, status => StatusMessage = status, _launchCts.Token);
            StatusMessage = exitCode == 0
                ? L("play.status.gameClosedOk")
                : string.Format(L("play.status.gameClosedError"), exitCode);
        }
        catch (OperationCanceledException)
        {
            // Cancelled by the user: nothing to report.
            StatusMessage = "";
        }
        catch (Exception ex)
        {
            // Any other failure is logged with its type name and shown to the user by its message
            // alone.
            LogService.Log("[LAUNCH] Failed: " + ex.GetType().Name + ": " + ex.Message);
            StatusMessage = ex.Message;
        }
        finally
        {
            // Clearing the field makes a later Cancel a no-op; setting IsLaunching to false also
            // resets the button text.
            _launchCts.Dispose();
            _launchCts = null;
            IsLaunching = false;
        }
    }

    [RelayCommand]
    private void Cancel() => _launchCts?.Cancel();

    [RelayCommand]
    private void Login() => RequestNavigateToAccount?.Invoke();

    [RelayCommand]
    private void CopyCrashReport()
    {
        // Clipboard access can fail, so the error text is shown instead of letting the exception
        // escape.
        try
        {
            System.Windows.Clipboard.SetText(LogService.GetRecentLog());
            StatusMessage = L("play.status.clipboardCopied");
        }
        catch (Exception ex)
        {
            StatusMessage = L("play.status.clipboardFailed") + ": " + ex.Message;
        }
    }

    partial void OnIsInitializingChanged(bool value) => RefreshPlayButtonText();
    partial void OnIsLaunchingChanged(bool value) => RefreshPlayButtonText();

    /// <summary>
    /// Loading takes priority over launching, which takes priority over the plain label.
    /// </summary>
    private void RefreshPlayButtonText() =>
        PlayButtonText = IsInitializing ? L("play.loading") : IsLaunching ? L("play.starting") : L("play.button");

    private static string L(string key) => LocalizationService.Instance[key];
}
