/*
 * Contract for a bindings document over CIM bindings in a given mode; both setters return the
 * interface, so they can be chained.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ICimSchemeBindingsDocument : IDocument
    {
        ICimSchemeBindingsDocument SetOwner(ICimSchemeDocument document);

        ICimSchemeBindingsDocument SetInput(IEnumerable<CimBinding> bindings, CimSchemeBindingsMode mode);
    }
}
