using System.Windows.Controls;

namespace ControlCenterSollelor.Controls;

/// <summary>
/// Lógica interna para UserPopup.xaml
/// </summary>
internal partial class UserPopup : UserControl
{
    public UserPopup()
    {
        // Loads the XAML content. This type has no logic of its own.
        InitializeComponent();
    }
}
