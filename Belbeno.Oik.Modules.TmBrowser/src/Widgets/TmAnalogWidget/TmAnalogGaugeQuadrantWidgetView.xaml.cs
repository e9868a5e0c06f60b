/*
 * Code-behind whose constructor only loads this control's XAML markup, adding no other behaviour.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogGaugeQuadrantWidgetView : UserControl
{
    public TmAnalogGaugeQuadrantWidgetView()
    {
        InitializeComponent();
    }
}
