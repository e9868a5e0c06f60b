/*
 * User control whose constructor only loads its XAML markup; it keeps no fields or state.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogGaugeLinearVert1X2WidgetView : UserControl
{
    public TmAnalogGaugeLinearVert1X2WidgetView()
    {
        InitializeComponent();
    }
}
