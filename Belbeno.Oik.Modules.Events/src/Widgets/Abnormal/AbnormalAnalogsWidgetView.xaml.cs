/*
 * Code-behind that only loads its XAML; AbnormalAnalogsWidgetViewModel pairs with it through its
 * ViewType attribute.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.Abnormal
{
	public partial class AbnormalAnalogsWidgetView : UserControl
	{
		public AbnormalAnalogsWidgetView()
		{
			InitializeComponent();
		}
	}
}
