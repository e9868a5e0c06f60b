using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
	public partial class ChartWidgetView : UserControl
	{
		/// <summary>
		/// InitializeComponent is never called, so the XAML content is not loaded by this
		/// constructor.
		/// </summary>
		public ChartWidgetView()
		{
		}
	}
}
