/*
 * Loads the play page's XAML layout and holds no other logic.
 */
using System.Windows.Controls;

namespace EliteClient.Launcher.Views;

public partial class PlayView : UserControl
{
    public PlayView()
    {
        InitializeComponent();
    }
}
