/*
 * History view of a Tob's bindings, given an optional binding id to highlight.
 */
using System;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeBindingsHistory : IDocument
    {
        ISchemeBindingsHistory SetInput(Tob tob, Guid? highlightBindingId = null);
    }
}
