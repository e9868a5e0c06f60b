/*
 * Code-behind for a WPF UserControl whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

public partial class ExcelDashbordTelerik : UserControl
{
    public ExcelDashbordTelerik()
    {
        InitializeComponent();
    }
}
