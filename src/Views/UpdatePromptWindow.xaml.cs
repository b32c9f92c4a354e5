using System.Windows;

namespace EliteClient.Launcher.Views;

public partial class UpdatePromptWindow : Window
{
    /// <summary>True once the user chose to update; closing the window any other way declines.</summary>
    public bool Accepted { get; private set; }

    public UpdatePromptWindow(string localVersion, string serverVersion)
    {
        InitializeComponent();
        LocalVersionText.Text = "Installierte Version: " + localVersion;
        ServerVersionText.Text = "Neue Version: " + serverVersion;
    }

    private void OnUpdate(object sender, RoutedEventArgs e)
    {
        Accepted = true;
        Close();
    }

    private void OnLater(object sender, RoutedEventArgs e) => Close();
}
