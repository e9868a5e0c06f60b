/*
 * Popup document registered under the WhatsNew factory id. Its only member exposes a fixed
 * release-notes address for the view to bind to.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.SideDocuments.WhatsNew
{
    [PopupDocument(
        FactoryId = "WhatsNew",
        DocumentType = typeof(IWhatsNewDocument),
        FactoryName = "Что нового?")]
    [Export(typeof(IWhatsNewDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class WhatsNewViewModel : Document, IWhatsNewDocument
    {
        public string UrlReleases => "https://vendor.example/releases/2026-1";
    }
}
