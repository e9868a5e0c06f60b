/*
 * Document that shows CIM bindings. SetOwner ties it to its scheme, SetInput passes the bindings
 * and category, and both return the interface for chaining.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ICimSchemeBindings : IDocument
    {
        ICimSchemeBindings SetOwner(ICimSchemeDocument document);
        ICimSchemeBindings SetInput(IEnumerable<CimBinding> bindings, CimSchemeBindingsMode mode);
    }
}
