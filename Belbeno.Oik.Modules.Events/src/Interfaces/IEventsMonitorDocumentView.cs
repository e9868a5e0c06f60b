/*
 * Gives callers the monitor view's Telerik RadGridView and its current TmUnionEventProxy events,
 * and lets them scroll to one.
 */
using System.Collections.Generic;
using AppBaseNs.TmServices;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    public interface IEventsMonitorDocumentView
    {
        RadGridView GridViewElement { get; }

        IEnumerable<TmUnionEventProxy> CurrentCollection { get; }

        void ScrollTo(TmUnionEventProxy element);
    }
}
