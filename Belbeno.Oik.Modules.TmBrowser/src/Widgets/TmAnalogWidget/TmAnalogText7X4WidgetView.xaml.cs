/*
 * View that TmAnalogText7X4WidgetViewModel names in ViewType; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogText7X4WidgetView : UserControl
{
    public TmAnalogText7X4WidgetView()
    {
        InitializeComponent();
    }
}
