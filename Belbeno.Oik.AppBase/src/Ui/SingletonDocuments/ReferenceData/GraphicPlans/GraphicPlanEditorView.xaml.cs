using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans
{
    public partial class GraphicPlanEditorView : UserControl
    {
        /// <summary>
        /// The view is bound to the editor by its XAML.
        /// </summary>
        public GraphicPlanEditorView()
        {
            InitializeComponent();
        }
    }
}
