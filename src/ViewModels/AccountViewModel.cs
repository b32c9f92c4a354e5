/*
 * Drives Microsoft sign-in for the game account and mirrors the result into the play view model
 * and the persisted settings. One login handler is created lazily and backed by an accounts file
 * under the user's application data folder. It serves silent restore, interactive login and
 * signout. Each successful path goes through SetLoggedIn and then writes the username and
 * logged-in flag to settings before saving, and logout reverses all of it. Failures become
 * localized messages through ClassifyAuthError, and a language change re-renders every localized
 * text that depends on the current state.
 */
using CmlLib.Core.Auth.Microsoft;
using CmlLib.Core.Auth.Microsoft.Sessions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EliteClient.Launcher.Services;
using XboxAuthNet.Game;

namespace EliteClient.Launcher.ViewModels;

public partial class AccountViewModel : ObservableObject
{
    private readonly SettingsService _settings;
    private readonly PlayViewModel _playVm;
    /// <summary>
    /// Null until GetLoginHandler first runs; after that the same handler and its account store are
    /// reused by restore, login and logout.
    /// </summary>
    private JELoginHandler? _loginHandler;
    [ObservableProperty] private bool _isLoggedIn;
    [ObservableProperty] private string _username = "";
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private bool _isLoggingIn;
    [ObservableProperty] private bool _showStatus;
    /// <summary>
    /// Bound button caption, kept in step with IsLoggingIn by the generated change hook and by
    /// OnLanguageChanged.
    /// </summary>
    [ObservableProperty] private string _loginButtonText = "";
    [ObservableProperty] private string _loggedInAsText = "";

    public AccountViewModel(SettingsService settings, PlayViewModel playVm)
    {
        _settings = settings;
        _playVm = playVm;
        LoginButtonText = BuildLoginButtonText();
        // The subscription on the shared localization instance keeps the texts following later
        // language switches.
        LocalizationService.Instance.LanguageChanged += OnLanguageChanged;
    }

    private JELoginHandler GetLoginHandler()
    {
        if (_loginHandler is not null) return _loginHandler;

        // On Windows this resolves to a path like the user's roaming application data folder plus
        // EliteClient\accounts.json, which the handler's account manager uses.
        var accountPath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "EliteClient", "accounts.json");

        _loginHandler = new JELoginHandlerBuilder().WithAccountManager(accountPath).Build();
        return _loginHandler;
    }

    /// <summary>
    /// Updates this view model and the play view model's login flag and status text; it does not
    /// touch settings, which callers write and save themselves.
    /// </summary>
    public void SetLoggedIn(string username)
    {
        IsLoggedIn = true;
        Username = username;
        _playVm.IsLoggedIn = true;
        _playVm.AuthStatus = string.Format(L("play.auth.loggedInAs"), username);
        LoggedInAsText = string.Format(L("account.loggedInAs"), username);
    }

    /// <summary>
    /// Returns false when there is no default account, when silent authentication yields no
    /// session, or when anything throws; errors are only logged, not shown to the user.
    /// </summary>
    public async Task<bool> TryRestoreSessionAsync()
    {
        try
        {
            var handler = GetLoginHandler();
            var account = handler.AccountManager.GetDefaultAccount() as JEGameAccount;
            if (account is null) return false;

            var msession = await handler.AuthenticateSilently(account);
            if (msession is null) return false;

            _playVm.Session = msession;
            // "Player" is only a display fallback, while settings receive the raw username, which
            // may be null.
            SetLoggedIn(msession.Username ?? "Player");
            _settings.Settings.Username = msession.Username;
            _settings.Settings.LoggedIn = true;
            _settings.Save();
            return true;
        }
        catch (Exception ex)
        {
            LogService.Log("[AUTH] Silent restore failed: " + ClassifyAuthError(ex));
            return false;
        }
    }

    [RelayCommand]
    private async Task Login()
    {
        // Re-entrancy guard: a second click while a login is running does nothing.
        if (IsLoggingIn) return;
        // Setting this flag also fires OnIsLoggingInChanged, which switches the caption to the
        // running text.
        IsLoggingIn = true;
        LoginButtonText = L("account.loginRunning");
        ShowStatus = true;
        StatusMessage = L("account.status.startingLogin");
        try
        {
            var handler = GetLoginHandler();
            // Interactive authentication; if it throws, nothing is stored and the catch shows a
            // classified message instead.
            var session = await handler.Authenticate();
            _playVm.Session = session;
            SetLoggedIn(session.Username ?? "Player");
            _settings.Settings.Username = session.Username;
            _settings.Settings.LoggedIn = true;
            _settings.Save();
            StatusMessage = string.Format(L("account.status.loginSuccess"), session.Username);
        }
        catch (Exception ex)
        {
            StatusMessage = ClassifyAuthError(ex);
        }
        finally
        {
            // Runs on success and failure alike so the button becomes usable again.
            IsLoggingIn = false;
            LoginButtonText = BuildLoginButtonText();
        }
    }

    /// <summary>
    /// Searches the exception message plus its inner message, case-insensitively, and the first
    /// matching group wins, so the order of checks decides the result. For example "invalid_grant:
    /// token expired" maps to the expired text, and a message containing both "cancel" and
    /// "timeout" maps to cancelled. Unmatched errors are logged with their type name and returned
    /// with the raw message appended.
    /// </summary>
    private static string ClassifyAuthError(Exception ex)
    {
        var msg = ex.Message;
        var inner = ex.InnerException?.Message ?? "";
        var combined = msg + " " + inner;

        if (combined.Contains("cancel", StringComparison.OrdinalIgnoreCase))
            return L("account.error.cancelled");
        if (combined.Contains("expired", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("invalid_grant", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("AADSTS700082", StringComparison.OrdinalIgnoreCase))
            return L("account.error.expired");
        if (combined.Contains("timeout", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("timed out", StringComparison.OrdinalIgnoreCase) ||
            ex is TaskCanceledException)
            return L("account.error.timeout");
        if (combined.Contains("does not own", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("NOT_FOUND", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("404", StringComparison.OrdinalIgnoreCase))
            return L("account.error.noProfile");
        if (combined.Contains("network", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("SocketException", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("No such host", StringComparison.OrdinalIgnoreCase))
            return L("account.error.network");

        LogService.Log("[AUTH] Unclassified error: " + ex.GetType().Name + ": " + msg);
        return L("account.error.failed") + ": " + msg;
    }

    [RelayCommand]
    private async Task Logout()
    {
        // Signout failures are swallowed, so the local logged-out state below is applied
        // regardless.
        try
        {
            var handler = GetLoginHandler();
            var account = handler.AccountManager.GetDefaultAccount() as JEGameAccount;
            if (account is not null) await handler.Signout(account);
        }
        catch { }

        IsLoggedIn = false;
        Username = "";
        _playVm.IsLoggedIn = false;
        _playVm.Session = null;
        _playVm.AuthStatus = L("play.auth.notLoggedIn");
        LoggedInAsText = string.Empty;
        _settings.Settings.LoggedIn = false;
        _settings.Settings.Username = null;
        _settings.Save();
        ShowStatus = false;
        StatusMessage = "";
        LoginButtonText = BuildLoginButtonText();
    }

    private static string L(string key) => LocalizationService.Instance[key];

    private string BuildLoginButtonText() => "🔗  " + L("account.loginButton");
    /// <summary>
    /// Rebuilds the account and play status texts from the current state; while a login runs, the
    /// caption keeps the running text.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        if (IsLoggedIn && !string.IsNullOrWhiteSpace(Username))
        {
            LoggedInAsText = string.Format(L("account.loggedInAs"), Username);
            _playVm.AuthStatus = string.Format(L("play.auth.loggedInAs"), Username);
        }
        else
        {
            _playVm.AuthStatus = L("play.auth.notLoggedIn");
        }

        LoginButtonText = IsLoggingIn ? L("account.loginRunning") : BuildLoginButtonText();
    }

    /// <summary>
    /// Generated property hook that runs whenever IsLoggingIn changes value.
    /// </summary>
    partial void OnIsLoggingInChanged(bool value) => LoginButtonText = value ? L("account.loginRunning") : BuildLoginButtonText();
}
