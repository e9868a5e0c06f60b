/*
 * Code-behind for the topology trace side document; it only loads its XAML.
 */
namespace AppBaseNs.Ui.SideDocuments.ModelTopologyTrace
{
    public partial class ModelTopologyTraceDocumentView
    {
        public ModelTopologyTraceDocumentView()
        {
            InitializeComponent();
        }
    }
}
