/*
 * Displays update download progress: SetProgress puts a 0..100 percent on the bar and a short text
 * beside it.
 */
using System.Windows;

namespace EliteClient.Launcher.Views;

public partial class UpdateProgressWindow : Window
{
    public UpdateProgressWindow()
    {
        InitializeComponent();
    }

    public void SetProgress(int percent, string message)
    {
        Progress.Value = percent;
        MessageText.Text = message;
    }
}
