/*
 * Gives callers the alerts view's Telerik RadGridView and its current TmAlertProxy items, and lets
 * them scroll to one.
 */
using AppBaseNs.TmServices;
using System.Collections.Generic;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    public interface IAlertsDocumentView
    {
        RadGridView GridViewElement { get; }

        bool IsInCellContextMenu { get; }

        IEnumerable<TmAlertProxy> CurrentCollection { get; }

        void ScrollTo(TmAlertProxy element);
    }
}
