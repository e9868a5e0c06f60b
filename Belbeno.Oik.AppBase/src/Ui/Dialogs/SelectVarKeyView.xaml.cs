/*
 * Bare code-behind: constructing the control loads its XAML layout, nothing more.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs;

public partial class SelectVarKeyView : UserControl
{
    public SelectVarKeyView()
    {
        InitializeComponent();
    }
}
