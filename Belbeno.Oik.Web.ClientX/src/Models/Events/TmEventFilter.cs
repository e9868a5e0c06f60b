/*
 * Describes what the events archive is queried with, along with saved filter templates and how a
 * saved one becomes an archive context. A template's context stores only the optional parts of a
 * filter. Anything left null there keeps the value a fresh EventsArchiveContext starts with, while
 * the template's booleans and source are always copied over.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Events;

/// <summary>What the events archive asks the API for.</summary>
public class TmEventFilter
{
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// By default every type and every importance passes.
    /// </summary>
    public TmEventTypes Types { get; set; } = TmEventTypes.Any;
    public TmEventImportances Importances { get; set; } = TmEventImportances.All;
    /// <summary>Comma-joined tag addresses.</summary>
    public string TmAddrList { get; set; } = string.Empty;
    public bool ExcludeFromReserve { get; set; }
    public bool HasNoteComment { get; set; }
    public bool HasNoteTime { get; set; }
    public List<Guid> NoteTagIds { get; set; } = new();
    public List<int> StatusClassIdList { get; set; } = new();
    public List<TmUserActionCategory> Categories { get; set; } = new();
    /// <summary>
    /// Any source other than Union makes IsAdvanced true, as does any list with entries. A
    /// TmAddrList holding only whitespace does not.
    /// </summary>
    public TmEventSource Source { get; set; }
    public List<string> EquipmentList { get; set; } = new();

    /// <summary>Whether more than the time, types and importances narrows the archive.</summary>
    public bool IsAdvanced => !string.IsNullOrWhiteSpace(TmAddrList) || ExcludeFromReserve || HasNoteComment ||
                              HasNoteTime || NoteTagIds.Count > 0 || StatusClassIdList.Count > 0 ||
                              Categories.Count > 0 || Source != TmEventSource.Union || EquipmentList.Count > 0;
}

/// <summary>A saved events filter, by its name.</summary>
public class EventsFilterTemplate(string name, EventsFilterTemplateContext templateContext)
{
    public string Name { get; } = name;
    public EventsFilterTemplateContext TemplateContext { get; } = templateContext;
}

/// <summary>A saved events filter as stored (JSON); what is not set keeps the archive's defaults.</summary>
public class EventsFilterTemplateContext
{
    /// <summary>
    /// Null means the value was not saved, so the archive context's own value is kept.
    /// </summary>
    public TmEventTypes? Types { get; set; }
    public TmEventImportances? Importances { get; set; }
    public string? TmAddrList { get; set; }
    public List<Guid>? NoteTagIds { get; set; }
    public List<int>? StatusClassIdList { get; set; }
    public bool ExcludeFromReserve { get; set; }
    public bool HasNoteComment { get; set; }
    public bool HasNoteTime { get; set; }
    public List<TmUserActionCategory>? UserActionCategoriesList { get; set; }
    public List<string>? EquipmentList { get; set; }
    public TmEventSource SelectedEventsSource { get; set; }

    /// <summary>
    /// The time range is not part of a template, so it always comes from the fresh context. Lists
    /// are handed over without copying, so the returned context shares them with this template.
    /// </summary>
    public EventsArchiveContext ToEventsArchiveContext()
    {
        var context = new EventsArchiveContext
        {
            ExcludeFromReserve = ExcludeFromReserve,
            HasNoteComment = HasNoteComment,
            HasNoteTime = HasNoteTime,
            SelectedEventsSource = SelectedEventsSource,
        };
        if (Types is not null) context.Types = Types.Value;
        if (Importances is not null) context.Importances = Importances.Value;
        if (TmAddrList is not null) context.TmAddrList = TmAddrList;
        if (NoteTagIds is not null) context.NoteTagIds = NoteTagIds;
        if (StatusClassIdList is not null) context.StatusClassIdList = StatusClassIdList;
        if (UserActionCategoriesList is not null) context.UserActionCategoriesList = UserActionCategoriesList;
        if (EquipmentList is not null) context.EquipmentList = EquipmentList;
        return context;
    }
}
