/*
 * Loads the account page's XAML layout and holds no other logic.
 */
using System.Windows.Controls;

namespace EliteClient.Launcher.Views;

public partial class AccountView : UserControl
{
    public AccountView()
    {
        InitializeComponent();
    }
}
