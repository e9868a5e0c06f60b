/*
 * Registers the PDF viewer as a regular document kind through the RegularDocument attribute,
 * giving its factory id, interface type, caption and tab icon key. Parameter resolving is
 * inherited from the base class.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer
{
    [RegularDocument(
        FactoryId = FactoryIds.PdfViewer,
        DocumentType = typeof(IPdfViewer),
        FactoryName = "PDF",
        IconKey = "|TabPdf")]
    public sealed class DocumentRegistration : DocParamsResolverBase
    {
    }
}
