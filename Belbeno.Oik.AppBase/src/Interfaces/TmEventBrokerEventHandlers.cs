/*
 * Delegates for the change events. Each handler gets the sender and an EventArgs<T> that wraps the
 * payload: a digest, a list or a TmEventImportances value.
 */
using AppBaseNs.TmServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Interfaces
{
    // The event broker's and the event monitors' change notifications (ITmEventBroker.cs).
    public delegate void TmEventsDigestEventHandler(object sender, EventArgs<EventsDigest> e);

    public delegate void TmAlertsDigestEventHandler(object sender, EventArgs<AlertsDigest> e);

    public delegate void TmEventsTailListEventHandler(object sender, EventArgs<IList<TmUnionEventProxy>> e);

    public delegate void TmAlertsTailListEventHandler(object sender, EventArgs<IList<TmAlert>> e);

    /// <summary>
    /// The payload is one TmEventImportances value rather than a list.
    /// </summary>
    public delegate void SoundDigestEventHandler(object sender, EventArgs<TmEventImportances> e);
}
