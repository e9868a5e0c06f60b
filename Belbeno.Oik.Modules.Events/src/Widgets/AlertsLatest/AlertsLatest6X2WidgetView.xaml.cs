/*
 * Code-behind for a WPF user control; construction just runs InitializeComponent to build the XAML
 * content.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest;

public partial class AlertsLatest6X2WidgetView : UserControl
{
    public AlertsLatest6X2WidgetView()
    {
        InitializeComponent();
    }
}
