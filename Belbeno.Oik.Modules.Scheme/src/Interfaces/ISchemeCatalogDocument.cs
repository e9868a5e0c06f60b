/*
 * Contract for a catalog document that lets a scheme document be attached to it.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeCatalogDocument:IDocument
    {
        void SetSchemeDocument(ISchemeDocument document);
    }
}
