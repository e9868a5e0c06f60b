/*
 * Contract for a bindings editor: link a scheme document, load a tech object with its bindings,
 * and later replace only the bindings through UpdateBindings.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeObjectBindingsEditorDocument:IDocument
    {
        void SetSchemeDocument(ISchemeDocument document);

        void SetObjectBindings(TmTechObject tob,
            IEnumerable<TmTechObjectBinding> bindings);

        void UpdateBindings(IEnumerable<TmTechObjectBinding> bindings);
    }
}
