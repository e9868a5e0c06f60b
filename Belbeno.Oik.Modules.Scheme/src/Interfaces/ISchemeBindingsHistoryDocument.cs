/*
 * History document contract for one Tob; highlightBindingId is optional, and leaving it out passes
 * null.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeBindingsHistoryDocument : IDocument
    {
        ISchemeBindingsHistoryDocument SetInput(Tob tob, Guid? highlightBindingId = null);
    }
}
