/*
 * Holds no logic: the constructor loads this control's XAML markup.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs;

public partial class ConfirmDialogView : UserControl
{
    public ConfirmDialogView()
    {
        InitializeComponent();
    }
}
