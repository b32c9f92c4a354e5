using System.Windows;
using EliteClient.Launcher.ViewModels;

namespace EliteClient.Launcher;

public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel = new();

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _viewModel;
        // Java detection, session restore and the cape list run once the window shows.
        Loaded += async (_, _) => await _viewModel.InitializeAsync();
    }
}
