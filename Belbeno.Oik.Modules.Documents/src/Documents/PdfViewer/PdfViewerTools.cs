/*
 * Joins the PDF viewer view model to its toolbar view through the CustomTools base, which keeps
 * the owning view model.
 */
using System.Windows.Controls;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer
{
    internal sealed class PdfViewerTools : CustomTools<PdfViewerViewModel, PdfViewerToolsView>
    {
        internal PdfViewerTools(PdfViewerViewModel owner) : base(owner)
        {
        }
    }
}
