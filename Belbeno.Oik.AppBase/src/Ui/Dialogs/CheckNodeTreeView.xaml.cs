/*
 * Code-behind for a XAML-defined WPF control, adding nothing beyond loading the markup.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs;

public partial class CheckNodeTreeView : UserControl
{
    public CheckNodeTreeView()
    {
        InitializeComponent();
    }
}
