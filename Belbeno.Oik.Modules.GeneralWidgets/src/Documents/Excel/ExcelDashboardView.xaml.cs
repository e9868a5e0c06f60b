/*
 * WPF user control whose only code loads its XAML-defined layout.
 */
namespace Belbeno.Oik.Modules.GeneralWidgets.Documents.Excel
{
	using System.Windows.Controls;

	public partial class ExcelDashboardView : UserControl
	{
		public ExcelDashboardView()
		{
			// Builds the visual tree from XAML; omitting it leaves the control empty.
			this.InitializeComponent();
		}
	}
}
