/*
 * Loads the capes page's XAML layout and holds no other logic.
 */
using System.Windows.Controls;

namespace EliteClient.Launcher.Views;

public partial class CapesView : UserControl
{
    public CapesView()
    {
        InitializeComponent();
    }
}
