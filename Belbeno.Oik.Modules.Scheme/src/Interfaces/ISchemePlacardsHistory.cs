/*
 * History view of a Tob's placards, given an optional placard id to highlight.
 */
using System;
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardsHistory : IDocument
    {
        ISchemePlacardsHistory SetInput(Tob tob, Guid? highlightPlacardId = null);
    }
}
