/*
 * Keeps an observable list of capes in step with the cape service, which owns storage and
 * selection. Each command calls the service first and then refills Capes from GetCapes, so the
 * list reflects the service's current data. HasCapes is recomputed only in LoadCapesAsync.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EliteClient.Launcher.Services;
using Microsoft.Win32;

namespace EliteClient.Launcher.ViewModels;

public partial class CapesViewModel : ObservableObject
{
    private readonly CapeService _capeService;
    public ObservableCollection<CapeInfo> Capes { get; } = new();
    [ObservableProperty] private bool _hasCapes;

    public CapesViewModel(CapeService capeService) { _capeService = capeService; }

    /// <summary>
    /// Completes synchronously; returning a Task lets callers await it alongside the other startup
    /// steps.
    /// </summary>
    public Task LoadCapesAsync()
    {
        Capes.Clear();
        foreach (var cape in _capeService.GetCapes()) Capes.Add(cape);
        HasCapes = Capes.Count > 0;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task UploadCape()
    {
        var dlg = new OpenFileDialog { Title = "Cape auswaehlen", Filter = "Bilder|*.png;*.jpg;*.jpeg;*.gif" };
        if (dlg.ShowDialog() == true)
        {
            try
            {
                // The file name without its extension becomes the cape's name, e.g. "red.png"
                // gives "red".
                var name = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
                _capeService.SaveCape(dlg.FileName, name);
                await LoadCapesAsync();
            }
            catch (Exception ex)
            {
                LogService.Log("[CAPE] Upload failed: " + ex.GetType().Name + ": " + ex.Message);
                System.Windows.MessageBox.Show(
                    "Cape konnte nicht hochgeladen werden.\n\n" + ex.Message,
                    "Upload fehlgeschlagen",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
            }
        }
    }

    [RelayCommand]
    private async Task DeleteCape(string capePath)
    {
        // Null or empty parameters from the view are ignored.
        if (string.IsNullOrEmpty(capePath)) return;
        _capeService.DeleteCape(capePath);
        await LoadCapesAsync();
    }

    [RelayCommand]
    private void SelectCape(string capePath)
    {
        _capeService.SelectCape(capePath);
        // Refilling the list lets the bound view pick up whatever the service changed while
        // selecting.
        var all = _capeService.GetCapes();
        Capes.Clear();
        foreach (var c in all) Capes.Add(c);
    }
}
