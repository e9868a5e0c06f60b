/*
 * WPF user control defined in XAML; the code-behind only calls InitializeComponent on
 * construction.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
    public partial class ProcessDialogView : UserControl
    {
        public ProcessDialogView()
        {
            InitializeComponent();
        }
    }
}
