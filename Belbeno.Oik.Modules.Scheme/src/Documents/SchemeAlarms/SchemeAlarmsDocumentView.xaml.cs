/*
 * Code-behind for the scheme alarms view that only loads its XAML.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeAlarms;

using System.Windows.Controls;

public partial class SchemeAlarmsDocumentView : UserControl
{
    public SchemeAlarmsDocumentView()
    {
        InitializeComponent();
    }
}
