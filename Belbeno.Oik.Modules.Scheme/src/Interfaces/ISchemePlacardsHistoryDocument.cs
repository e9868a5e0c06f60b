/*
 * History document contract for one Tob; highlightPlacardId is optional, and leaving it out passes
 * null.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using System;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardsHistoryDocument : IDocument
    {
        ISchemePlacardsHistoryDocument SetInput(Tob tob, Guid? highlightPlacardId = null);
    }
}
