/*
 * Code-behind of the known TM flags view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

public partial class ExcelDashboardScriptEditorKnownTmFlagsView : UserControl
{
    public ExcelDashboardScriptEditorKnownTmFlagsView()
    {
        InitializeComponent();
    }
}
