/*
 * View that TmAnalogText5X3WidgetViewModel names in ViewType; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogText5X3WidgetView : UserControl
{
    public TmAnalogText5X3WidgetView()
    {
        InitializeComponent();
    }
}
