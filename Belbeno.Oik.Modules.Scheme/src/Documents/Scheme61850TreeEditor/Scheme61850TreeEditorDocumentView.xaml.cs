/*
 * Code-behind for the IEC 61850 tree editor view that loads its XAML and stops preview
 * selection-change events here.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme61850TreeEditor;

using Belbeno.Oik.Modules.Scheme.Interfaces;
using System.Windows.Controls;

public partial class Scheme61850TreeEditorDocumentView : UserControl, IScheme61850TreeEditorView
{
    public Scheme61850TreeEditorDocumentView()
    {
        InitializeComponent();
    }

    private void OnPreviewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Marking the event handled means handlers further along its route that were registered
        // without handledEventsToo never see it.
        e.Handled = true;
    }
}
