/*
 * Bare code-behind for the script log control, with an empty constructor.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptLog;

public partial class ExcelDashboardScriptLogView : UserControl
{
	public ExcelDashboardScriptLogView()
	{
	}
}
