/*
 * User control that only loads its XAML markup when constructed; no logic here.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget;

public partial class TmAnalogText2X1WidgetView : UserControl
{
    public TmAnalogText2X1WidgetView()
    {
        InitializeComponent();
    }
}
