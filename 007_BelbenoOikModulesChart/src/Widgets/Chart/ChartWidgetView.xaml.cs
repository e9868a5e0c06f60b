using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
	public partial class ChartWidgetView : UserControl
	{
		public ChartWidgetView()
		{
			InitializeComponent();
		}
	}
}
