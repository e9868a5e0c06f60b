/*
 * Bindings document for a scheme. SetOwner ties it to the scheme, SetInput passes bindings and
 * mode, and both return the interface for chaining.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeBindings :
        IDocument
    {
        ISchemeBindings SetOwner(ISchemeDocument document);
        ISchemeBindings SetInput(IEnumerable<TobBinding> bindings, SchemeBindingsMode mode);
    }
}
