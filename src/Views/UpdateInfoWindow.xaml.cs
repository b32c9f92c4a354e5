/*
 * Shows a given message in a small window that closes when OK is handled.
 */
using System.Windows;

namespace EliteClient.Launcher.Views;

public partial class UpdateInfoWindow : Window
{
    public UpdateInfoWindow(string message)
    {
        InitializeComponent();
        MessageText.Text = message;
    }

    private void OnOk(object sender, RoutedEventArgs e) => Close();
}
