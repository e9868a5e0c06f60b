using System.Windows;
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

    /// <summary>Whether the tile reads right to left; the bars' item style follows it.</summary>
    public bool IsFlowDirectionRtl => FlowDirection == FlowDirection.RightToLeft;
}
