/*
 * Code-behind with no logic beyond loading the view's XAML markup.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Events.Widgets.ApsAlarms;

public partial class AlarmsWidgetView : UserControl
{
    public AlarmsWidgetView()
    {
        InitializeComponent();
    }
}
