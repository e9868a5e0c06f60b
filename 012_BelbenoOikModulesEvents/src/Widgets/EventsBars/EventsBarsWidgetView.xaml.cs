using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.EventsBars;

public partial class EventsBarsWidgetView : UserControl
{
    /// <summary>
    /// Bound to EventsBarsWidgetViewModel through its ViewType attribute.
    /// </summary>
    public EventsBarsWidgetView()
    {
        InitializeComponent();
    }
}
