/*
 * Binding editor for one Tob. SetOwner ties it to a scheme, SetInput passes the object and its
 * bindings, and SetTechParamsOnly switches it to technical parameters.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeBindingsEditorDocument : IDocument
    {
        ISchemeBindingsEditorDocument SetOwner(ISchemeDocument owner);
        ISchemeBindingsEditorDocument SetInput(Tob tob, IEnumerable<TobBinding> bindings);
        ISchemeBindingsEditorDocument SetTechParamsOnly();
    }
}
