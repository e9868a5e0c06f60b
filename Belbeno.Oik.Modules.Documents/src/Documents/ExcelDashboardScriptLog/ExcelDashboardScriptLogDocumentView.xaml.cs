/*
 * WPF user control code-behind whose constructor only builds the layout declared in its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptLog;

public partial class ExcelDashboardScriptLogDocumentView : UserControl
{
    public ExcelDashboardScriptLogDocumentView()
    {
        InitializeComponent();
    }
}
