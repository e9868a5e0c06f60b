/*
 * Code-behind with no logic of its own; the constructor just loads the XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogGaugeLinearHor2X1WidgetView : UserControl
{
    public TmAnalogGaugeLinearHor2X1WidgetView()
    {
        InitializeComponent();
    }
}
