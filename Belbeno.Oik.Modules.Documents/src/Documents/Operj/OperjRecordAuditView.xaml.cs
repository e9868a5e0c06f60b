/*
 * Code-behind that only loads the audit view's XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj;

public partial class OperjRecordAuditView : UserControl
{
    public OperjRecordAuditView()
    {
        InitializeComponent();
    }
}
