/*
 * User control whose constructor only loads its XAML markup and holds no state.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogGaugeCompassWidgetView : UserControl
{
    public TmAnalogGaugeCompassWidgetView()
    {
        InitializeComponent();
    }
}
