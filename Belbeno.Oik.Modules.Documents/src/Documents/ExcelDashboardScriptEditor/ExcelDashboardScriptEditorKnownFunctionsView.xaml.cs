/*
 * Code-behind with no logic of its own; the constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

public partial class ExcelDashboardScriptEditorKnownFunctionsView : UserControl
{
    public ExcelDashboardScriptEditorKnownFunctionsView()
    {
        InitializeComponent();
    }
}
