/*
 * Holds the code-behind half of partial class V1, whose constructor does nothing.
 */
namespace AppBaseNs.Ui.SideDocuments.WidgetSettings;

public partial class V1
{    
    public V1()
    {
    }
}
