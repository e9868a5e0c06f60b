/*
 * WPF user control whose constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer;

partial class PdfViewerToolsView : UserControl
{

    public PdfViewerToolsView()
    {
        // Without this call, the controls declared in markup are never created.
        InitializeComponent();
    }
}
