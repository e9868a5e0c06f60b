/*
 * Code-behind for the four-bar alert tile; the constructor only loads the markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsBars
{
	public partial class AlertsBarsWidgetView : UserControl
	{
		public AlertsBarsWidgetView()
		{
			InitializeComponent();
		}
	}
}
