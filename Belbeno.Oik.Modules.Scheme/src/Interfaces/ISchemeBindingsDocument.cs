/*
 * Contract for a bindings document over TobBinding items in a SchemeBindingsMode; both setters
 * return the interface, so they can be chained.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeBindingsDocument : IDocument
    {
        ISchemeBindingsDocument SetOwner(ISchemeDocument document);

        ISchemeBindingsDocument SetInput(IEnumerable<TobBinding> bindings, SchemeBindingsMode mode);
    }
}
