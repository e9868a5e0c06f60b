/*
 * Gives callers the archive view's Telerik RadGridView and its current sequence of
 * TmUnionEventProxy events.
 */
using System.Collections.Generic;
using AppBaseNs.TmServices;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    public interface IEventsArchiveDocumentView
    {
        RadGridView GridViewElement { get; }

        IEnumerable<TmUnionEventProxy> CurrentCollection { get; }
    }
}
