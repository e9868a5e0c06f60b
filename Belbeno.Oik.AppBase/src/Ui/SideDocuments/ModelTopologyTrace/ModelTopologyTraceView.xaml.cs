/*
 * Code-behind for the model topology trace view; it only loads the XAML-defined UI.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.ModelTopologyTrace
{
    public partial class ModelTopologyTraceView : UserControl
    {
        public ModelTopologyTraceView()
        {
            InitializeComponent();
        }
    }
}
