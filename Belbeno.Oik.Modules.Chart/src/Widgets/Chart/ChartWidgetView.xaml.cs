using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
	public partial class ChartWidgetView : UserControl
	{
		public ChartWidgetView()
		{
			InitializeComponent();
			// The chart's line is outside the element tree and gets no DataContext of its own.
			PointsSeries.SetBinding(Telerik.Windows.Controls.ChartView.ChartSeries.ItemsSourceProperty,
				new System.Windows.Data.Binding("DataContext.Points") { Source = this });
		}
	}
}
