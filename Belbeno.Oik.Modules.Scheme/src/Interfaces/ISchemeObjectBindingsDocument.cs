/*
 * Contract for a bindings document: link a scheme document, then pass a tech object, its bindings
 * and the display mode in a single call.
 */
using System.Collections.Generic;

using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeObjectBindingsDocument 
        : IDocument            
    {
        void SetSchemeDocument(ISchemeDocument document);

        void SetObjectBindingsAndMode(TmTechObject tob,
            IEnumerable<TmTechObjectBinding> bindings,
            SchemeObjectBindingsMode mode);
    }
}
