using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans
{
    public partial class ReferenceGraphicPlansView : UserControl
    {
        /// <summary>
        /// The view is bound to the plan list by its XAML.
        /// </summary>
        public ReferenceGraphicPlansView()
        {
            InitializeComponent();
        }
    }
}
