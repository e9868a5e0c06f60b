/*
 * Holds the code-behind half of partial class WsView, whose constructor does nothing.
 */
namespace AppBaseNs.Ui.SideDocuments.WidgetSettings;

public partial class WsView
{    
    public WsView()
    {
    }
}
