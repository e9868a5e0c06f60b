/*
 * Tools panel for the events archive, tying its document view model to the tools view through the
 * base class.
 */
using Belbeno.Oik.Modules.Events.Documents.EventsArchive;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    internal sealed class EventsArchiveTools : AppBaseNs.ShellServices.CustomTools<EventsArchiveDocumentViewModel, EventsArchiveToolsView>
    {
        internal EventsArchiveTools(EventsArchiveDocumentViewModel owner) : base(owner)
        { }
    }
}
