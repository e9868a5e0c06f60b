/*
 * Code-behind that only loads the control's XAML layout when constructed.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

public partial class DocIdWithLookupComboBoxView : UserControl
{
    public DocIdWithLookupComboBoxView()
    {
        InitializeComponent();
    }
}
