/*
 * WPF user control code-behind; the constructor does nothing but load the control's XAML.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest;

public partial class AlertsLatest8X1WidgetView : UserControl
{
    public AlertsLatest8X1WidgetView()
    {
        InitializeComponent();
    }
}
