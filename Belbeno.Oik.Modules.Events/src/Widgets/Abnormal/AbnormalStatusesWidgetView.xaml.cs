/*
 * Code-behind that only loads its XAML; AbnormalStatusesWidgetViewModel pairs with it through its
 * ViewType attribute.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.Abnormal
{
	public partial class AbnormalStatusesWidgetView : UserControl
	{
		public AbnormalStatusesWidgetView()
		{
			InitializeComponent();
		}
	}
}
