/*
 * WPF user control code-behind; construction just builds the element tree declared in XAML.
 */
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
    public partial class CimExportDialogView : UserControl
    {
        public CimExportDialogView()
        {
            InitializeComponent();
        }
    }
}
