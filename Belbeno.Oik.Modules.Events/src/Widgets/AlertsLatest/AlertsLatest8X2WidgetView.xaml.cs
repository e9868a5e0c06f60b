/*
 * Code-behind for a WPF user control whose only work is InitializeComponent in its constructor.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest;

public partial class AlertsLatest8X2WidgetView : UserControl
{
    public AlertsLatest8X2WidgetView()
    {
        InitializeComponent();
    }
}
