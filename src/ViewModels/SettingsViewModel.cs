/*
 * Binds language and RAM settings to the UI, writes them back through SettingsService on save, and
 * imports or exports settings through file dialogs. The Saved flag and SavedMessage give transient
 * feedback that each command clears after a short delay. The button text follows both Saved and
 * the active language via the LanguageChanged subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EliteClient.Launcher.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace EliteClient.Launcher.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly SettingsService _settings;

    /// <summary>
    /// The toolkit generates the bindable properties Language, Ram, MaxRam, Saved, SavedMessage and
    /// SaveButtonText from these fields.
    /// </summary>
    [ObservableProperty] private string _language;
    [ObservableProperty] private int _ram;
    [ObservableProperty] private int _maxRam;
    [ObservableProperty] private bool _saved;
    [ObservableProperty] private string _savedMessage = "";
    [ObservableProperty] private string _saveButtonText = "";

    /// <summary>
    /// Fields are assigned directly, so neither change notifications nor OnRamChanged run during
    /// construction. _maxRam must be set before the clamp. For example, a stored Ram of 32 with 16
    /// GB installed becomes 16 and is saved at once.
    /// </summary>
    public SettingsViewModel(SettingsService settings)
    {
        _settings = settings;
        _language = NormalizeLanguage(settings.Settings.Language);
        _saveButtonText = L("settings.save");
        _maxRam = settings.GetSystemRamGb();
        _ram = Math.Max(1, Math.Min(settings.Settings.Ram, _maxRam));
        if (_ram != settings.Settings.Ram)
        {
            settings.Settings.Ram = _ram;
            settings.Save();
        }

        LocalizationService.Instance.LanguageChanged += OnLanguageChanged;
    }

    [RelayCommand]
    private async Task SaveSettings()
    {
        Language = NormalizeLanguage(Language);
        _settings.Settings.Language = Language;
        _settings.Settings.Ram = Ram;
        _settings.Save();
        // The language switches after saving, so the L lookups below already return text in the
        // new language.
        LocalizationService.Instance.SetLanguage(Language);
        Saved = true;
        SavedMessage = L("status.saved");
        SaveButtonText = L("settings.saved");
        // The confirmation lasts two seconds, then the button returns to its normal text.
        await Task.Delay(2000);
        Saved = false;
        SavedMessage = "";
        SaveButtonText = L("settings.save");
    }

    [RelayCommand]
    private async Task ExportSettings()
    {
        var dialog = new SaveFileDialog
        {
            Filter = "JSON (*.json)|*.json",
            FileName = "elite-client-settings.json",
            DefaultExt = ".json"
        };

        // ShowDialog returns a nullable bool, so both cancel and null exit without any message.
        if (dialog.ShowDialog() != true) return;

        try
        {
            _settings.ExportTo(dialog.FileName);
            Saved = true;
            SavedMessage = L("status.exported") + ": " + Path.GetFileName(dialog.FileName);
        }
        catch (Exception ex)
        {
            // Failures still set Saved so that the exception text becomes visible for the same 2.5
            // seconds.
            Saved = true;
            SavedMessage = L("status.exportFailed") + ": " + ex.Message;
        }

        await Task.Delay(2500);
        Saved = false;
        SavedMessage = "";
    }

    [RelayCommand]
    private async Task ImportSettings()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "JSON (*.json)|*.json",
            CheckFileExists = true
        };

        if (dialog.ShowDialog() != true) return;

        try
        {
            _settings.ImportFrom(dialog.FileName);
            Language = NormalizeLanguage(_settings.Settings.Language);
            // Assigning Ram passes through OnRamChanged. The clamp changes only the property, and
            // the settings keep the imported value until SaveSettings runs.
            Ram = _settings.Settings.Ram;
            LocalizationService.Instance.SetLanguage(Language);
            Saved = true;
            SavedMessage = L("status.imported");
        }
        catch (Exception ex)
        {
            Saved = true;
            SavedMessage = L("status.importFailed") + ": " + ex.Message;
        }

        await Task.Delay(2500);
        Saved = false;
        SavedMessage = "";
    }

    /// <summary>
    /// The assignment re-enters this hook with an in-range value, which then stops the recursion.
    /// For example, 0 becomes 1, and 64 with MaxRam 16 becomes 16.
    /// </summary>
    partial void OnRamChanged(int value)
    {
        var clamped = Math.Max(1, Math.Min(value, MaxRam));
        if (clamped != value)
            Ram = clamped;
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // The text is refreshed in the newly active language and still matches the current saved
        // or unsaved state.
        SaveButtonText = Saved ? L("settings.saved") : L("settings.save");
    }

    private static string L(string key) => LocalizationService.Instance[key];

    /// <summary>
    /// Only "de", in any letter case, is kept. Null or any other code, such as "fr", becomes "en".
    /// </summary>
    private static string NormalizeLanguage(string? language) =>
        string.Equals(language, "de", StringComparison.OrdinalIgnoreCase) ? "de" : "en";
}
