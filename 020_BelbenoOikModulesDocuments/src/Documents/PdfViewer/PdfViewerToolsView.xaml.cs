using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer;

partial class PdfViewerToolsView : UserControl
{

    /// <summary>
    /// This constructor does not call InitializeComponent, so markup content is not loaded through
    /// it.
    /// </summary>
    public PdfViewerToolsView()
    {
    }
}
