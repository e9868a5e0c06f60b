using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

internal partial class ToolsView: UserControl
{
}
