/*
 * Code-behind with no logic of its own; the constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogGaugeLinearHor1X1WidgetView : UserControl
{
    public TmAnalogGaugeLinearHor1X1WidgetView()
    {
        InitializeComponent();
    }
}
