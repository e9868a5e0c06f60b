/*
 * Code-behind for the plan list view; the view model reaches it through IGraphicPlanListView.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

public partial class PlanListView: UserControl, IGraphicPlanListView
{
    public PlanListView()
    {
        InitializeComponent();
    }
}
