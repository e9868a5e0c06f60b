namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

/// <summary>The view of the graphic plan list (PlanListView).</summary>
public interface IGraphicPlanListView
{
}
