/*
 * Code-behind whose constructor only builds the control from its XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsSingleBar;

public partial class AlertsSingleBarWidgetView : UserControl
{
    public AlertsSingleBarWidgetView()
    {
        InitializeComponent();
    }
}
