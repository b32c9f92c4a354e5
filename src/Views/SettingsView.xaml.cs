/*
 * Loads the settings page's XAML layout and holds no other logic.
 */
using System.Windows.Controls;

namespace EliteClient.Launcher.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
