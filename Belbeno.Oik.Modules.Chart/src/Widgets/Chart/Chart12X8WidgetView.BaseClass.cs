using System.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
    // The constructor stands in Chart12X8WidgetView.xaml.cs; this piece names the base class.
    public partial class Chart12X8WidgetView : UserControl
    {
    }
}
