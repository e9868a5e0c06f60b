/*
 * WPF user control code-behind; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

internal partial class ExcelDashboardToolsView : UserControl
{
    public ExcelDashboardToolsView()
    {
        InitializeComponent();
    }
}
