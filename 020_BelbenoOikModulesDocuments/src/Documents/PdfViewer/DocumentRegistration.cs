using System.ComponentModel.Composition;
using Belbeno.Oik.AppBase.DataPresentation;
using Belbeno.Oik.AppBase.DataServices;
using Belbeno.Oik.AppBase.Interfaces;
using Belbeno.Oik.AppBase.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.TreeView;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer
{
    /// <summary>
    /// Registers the PDF tab type with factory id 701 for IPdfViewer; this class holds no members
    /// of its own.
    /// </summary>
    [RegularDocument(
        FactoryId = 701,
        DocumentType = typeof(IPdfViewer),
        FactoryName = "PDF",
        IconKey = "|TabPdf")]
    public sealed class DocumentRegistration : DocParamsResolverBase
    {
    }
}
