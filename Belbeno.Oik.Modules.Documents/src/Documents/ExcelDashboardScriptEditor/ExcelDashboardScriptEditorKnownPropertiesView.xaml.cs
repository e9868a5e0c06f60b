/*
 * Code-behind with no logic of its own; all content and bindings come from the XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

public partial class ExcelDashboardScriptEditorKnownPropertiesView : UserControl
{
    public ExcelDashboardScriptEditorKnownPropertiesView()
    {
        InitializeComponent();
    }
}
