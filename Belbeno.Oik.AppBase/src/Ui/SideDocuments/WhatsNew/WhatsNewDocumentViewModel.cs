/*
 * Popup what's-new document, exported through MEF as non-shared, that exposes a fixed
 * release-notes address and a font size for its view to bind to.
 */
using System.ComponentModel.Composition;

using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.SideDocuments.WhatsNew
{
    [PopupDocument(FactoryId = "WhatsNew", DocumentType = typeof(IWhatsNewDocument),
        FactoryName = "Что нового?")]
    [Export(typeof(IWhatsNewDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WhatsNewDocumentViewModel : Document, IWhatsNewDocument
    {
        public string UrlReleases => "https://belbeno.ru/releases/2026-3";

        public double FontSize => 12;
    }
}
