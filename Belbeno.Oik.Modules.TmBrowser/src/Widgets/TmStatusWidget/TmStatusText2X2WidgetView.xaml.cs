using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmStatusWidget
{
	/// <summary>
	/// Interaction logic for TmStatusText2X2WidgetView.xaml
	/// </summary>
	public partial class TmStatusText2X2WidgetView : UserControl
	{
		public TmStatusText2X2WidgetView()
		{
			InitializeComponent();
		}
	}
}
