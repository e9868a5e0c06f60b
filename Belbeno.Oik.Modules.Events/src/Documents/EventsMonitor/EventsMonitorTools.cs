/*
 * Binds the events monitor view model to its tools view through the CustomTools base, adding
 * nothing itself.
 */
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Events.Documents.EventsMonitor
{
    internal sealed class EventsMonitorTools : CustomTools<EventsMonitorDocumentViewModel, EventsMonitorToolsView>
    {
        internal EventsMonitorTools(EventsMonitorDocumentViewModel owner)
            : base(owner)
        {
        }
    }
}
