/*
 * Code-behind for a WPF user control whose constructor only runs InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardsHistory;

public partial class SchemePlacardsHistoryDocumentView : UserControl
{
    public SchemePlacardsHistoryDocumentView()
    {
        InitializeComponent();
    }
}
