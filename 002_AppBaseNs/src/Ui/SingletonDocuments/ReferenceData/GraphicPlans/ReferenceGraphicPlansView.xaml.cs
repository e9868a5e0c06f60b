using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans
{
    public partial class ReferenceGraphicPlansView : UserControl
    {
        /// <summary>
        /// Code-behind stays empty; the view is bound to the plan list by its XAML.
        /// </summary>
        public ReferenceGraphicPlansView()
        {
            InitializeComponent();
        }
    }
}
