/*
 * Code-behind for the document history view that only loads its markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentHistory;

public partial class DocumentHistoryView : UserControl
{
    public DocumentHistoryView()
    {
        InitializeComponent();
    }
}
