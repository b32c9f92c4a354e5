/*
 * Composes the launcher by building the settings service, the cape, cape sync and launch services,
 * and every page view model, then tracks which page is shown. Startup runs through
 * InitializeAsync. It detects Java, tries to restore the saved account session, clears stale
 * logged-in settings if that fails, and loads capes, then ends the play page's initializing state.
 * Java status text is derived from a stored detection state so it can be re-rendered when the
 * language changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EliteClient.Launcher.Services;

namespace EliteClient.Launcher.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Kept apart from the displayed text so RefreshJavaStatus can rebuild JavaStatus in any
    /// language.
    /// </summary>
    private enum JavaDetectionState
    {
        Searching,
        Found,
        NotFound,
    }

    [ObservableProperty] private object? _currentPage;
    [ObservableProperty] private string _javaStatus = LocalizationService.Instance["java.searching"];
    [ObservableProperty] private bool _javaFound;
    private readonly JavaDetectionService _javaDetection = new();
    private JavaDetectionState _javaDetectionState = JavaDetectionState.Searching;
    private string? _javaVersion;

    public SettingsService SettingsService { get; }
    public PlayViewModel Play { get; }
    public AccountViewModel Account { get; }
    public CapesViewModel Capes { get; }
    public ModsViewModel Mods { get; }
    public SettingsViewModel Settings { get; }

    public MainViewModel()
    {
        SettingsService = new SettingsService();
        // Settings must be loaded before the services and view models below read them.
        SettingsService.Load();

        var capeService = new CapeService(SettingsService);
        var capeSync = new CapeSyncService(SettingsService);
        var launcher = new MinecraftLaunchService(SettingsService, capeSync);

        Play = new PlayViewModel(SettingsService, launcher);
        // The lambda reads Account only when invoked, so Account being assigned on the next line
        // is early enough.
        Play.RequestNavigateToAccount = () => CurrentPage = Account;
        Account = new AccountViewModel(SettingsService, Play);
        Capes = new CapesViewModel(capeService);
        Mods = new ModsViewModel();
        Settings = new SettingsViewModel(SettingsService);

        LocalizationService.Instance.LanguageChanged += OnLanguageChanged;

        CurrentPage = Play;
    }

    /// <summary>
    /// Any unknown page key falls back to the play page.
    /// </summary>
    [RelayCommand] private void NavigateTo(string page) => CurrentPage = page switch
    {
        "play" => Play,
        "account" => Account,
        "capes" => Capes,
        "mods" => Mods,
        "settings" => Settings,
        _ => Play
    };

    public async Task InitializeAsync()
    {
        try
        {
            var java = await _javaDetection.DetectAsync();
            JavaFound = java.Found;
            _javaVersion = java.Version;
            _javaDetectionState = java.Found ? JavaDetectionState.Found : JavaDetectionState.NotFound;
            RefreshJavaStatus();

            var restored = await Account.TryRestoreSessionAsync();
            // Settings that claim a login which could not be restored are reset so they match the
            // real session state.
            if (!restored && SettingsService.Settings.LoggedIn && !string.IsNullOrEmpty(SettingsService.Settings.Username))
            {
                SettingsService.Settings.LoggedIn = false;
                SettingsService.Settings.Username = null;
                SettingsService.Save();
            }

            await Capes.LoadCapesAsync();
        }
        finally
        {
            // Runs even if a step above throws, so the play page leaves its initializing state;
            // the exception itself still propagates to the caller.
            Play.IsInitializing = false;
        }
    }

    [RelayCommand]
    private async Task RedetectJava()
    {
        // Shows the short searching text while detection runs.
        _javaDetectionState = JavaDetectionState.Searching;
        RefreshJavaStatus();

        var java = await _javaDetection.DetectAsync();
        JavaFound = java.Found;
        _javaVersion = java.Version;
        _javaDetectionState = java.Found ? JavaDetectionState.Found : JavaDetectionState.NotFound;
        RefreshJavaStatus();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        RefreshJavaStatus();
    }

    private void RefreshJavaStatus()
    {
        JavaStatus = _javaDetectionState switch
        {
            JavaDetectionState.Searching => LocalizationService.Instance["java.searchingShort"],
            JavaDetectionState.Found => "Java " + _javaVersion,
            _ => LocalizationService.Instance["java.notFound"],
        };
    }
}
