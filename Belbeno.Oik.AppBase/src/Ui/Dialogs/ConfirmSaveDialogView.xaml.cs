/*
 * Code-behind that only instantiates the control's XAML-declared visual tree.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs;

public partial class ConfirmSaveDialogView : UserControl
{
    public ConfirmSaveDialogView()
    {
        InitializeComponent();
    }
}
