using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

public partial class PlanEditorView : UserControl
{
}
