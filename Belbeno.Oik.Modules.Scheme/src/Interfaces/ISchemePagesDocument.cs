/*
 * Contract for a pages document whose only member links it to a scheme document.
 */
using AppBaseNs.Interfaces;

using Belbeno.Oik.Modules.Scheme.Models;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePagesDocument: IDocument
    {
        void SetSchemeDocument(ISchemeDocument document);
    }
}
