/*
 * Loads the mods page's XAML layout and holds no other logic.
 */
using System.Windows.Controls;

namespace EliteClient.Launcher.Views;

public partial class ModsView : UserControl
{
    public ModsView()
    {
        InitializeComponent();
    }
}
