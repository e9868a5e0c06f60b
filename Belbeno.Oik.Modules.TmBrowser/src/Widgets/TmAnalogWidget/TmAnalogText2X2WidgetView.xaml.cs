/*
 * View that TmAnalogText2X2WidgetViewModel names in ViewType; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogText2X2WidgetView : UserControl
{
    public TmAnalogText2X2WidgetView()
    {
        InitializeComponent();
    }
}
