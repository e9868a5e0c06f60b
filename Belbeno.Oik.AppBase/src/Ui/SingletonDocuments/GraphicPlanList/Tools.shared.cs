using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

/// <summary>
/// Workspace bar tools for the plan list, built from CustomTools with ToolsView.
/// </summary>
internal sealed class Tools(PlanListVm owner) : CustomTools<PlanListVm, ToolsView>(owner);
