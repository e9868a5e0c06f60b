/*
 * Holds the events archive query filter: time window, event types and importances, addresses, note
 * tags, status classes, user action categories, equipment and event source. A new instance gets a
 * local-time window from midnight yesterday to 23:59:59 today, with every type and importance
 * selected. The list and string members start empty rather than null.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models;

public class EventsArchiveContext : PageContext
{
    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public TmEventTypes Types { get; set; }

    public TmEventImportances Importances { get; set; }

    public string TmAddrList { get; set; } = string.Empty;

    public List<Guid> NoteTagIds { get; set; } = new List<Guid>();

    public List<int> StatusClassIdList { get; set; } = new List<int>(); // Id элементов

    public bool ExcludeFromReserve { get; set; }

    public bool HasNoteComment { get; set; }

    public bool HasNoteTime { get; set; }

    public List<TmUserActionCategory> UserActionCategoriesList { get; set; } =
        new List<TmUserActionCategory>();

    public IEnumerable<string> EquipmentList { get; set; } = Enumerable.Empty<string>();

    public TmEventSource SelectedEventsSource { get; set; }

    public EventsArchiveContext()
    {
        var date = DateTime.Now;

        // Example: created at 14:30 on the 10th, this gives 00:00:00 on the 9th; AddDays also
        // rolls back across month and year starts.
        StartTime = new DateTime(
            date.Year,
            date.Month,
            date.Day,
            0,
            0,
            0).AddDays(-1);
        // Ends at the last whole second of today, so the default window spans yesterday and today
        // in full.
        EndTime = new DateTime(
            date.Year,
            date.Month,
            date.Day,
            23,
            59,
            59);
        Types = TmEventTypes.Any;
        Importances = TmEventImportances.All;
    }
}
