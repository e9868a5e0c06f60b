/*
 * Code-behind whose constructor only loads this control's XAML markup, with no other logic.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogGaugeCircleWidgetView : UserControl
{
    public TmAnalogGaugeCircleWidgetView()
    {
        InitializeComponent();
    }
}
