/*
 * Code-behind for the placard type editor view; when a drag carries dropped files, drag-over is
 * marked handled, so that drag is not processed further.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.PlacardTypes;

public partial class PlacardTypeEditorView : UserControl
{
    public PlacardTypeEditorView()
    {
        InitializeComponent();
    }

    private void OnPreviewDragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Handled = true;
        }
    }
}
