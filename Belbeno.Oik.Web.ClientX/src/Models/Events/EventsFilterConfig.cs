/*
 * Holds the events archive's filter while the sidebar edits it, together with the option lists the
 * sidebar draws from. Type and importance flags are flipped bit by bit, and id lists are toggled
 * by membership. The hour and day shortcuts set both ends of the time range. SetFromContext and
 * ToContext copy every list in and out, so edits made here never reach a context already read or
 * returned. ToTmEventFilter turns the same state into the request filter.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models.Events;

/// <summary>
/// The events archive's filter as its sidebar edits it; it is kept in the page's context between
/// visits and turned into the filter the API is asked with.
/// </summary>
public class EventsFilterConfig
{
    public class EventSourceViewModel
    {
        public TmEventSource Value { get; init; }
        public string Title { get; init; } = string.Empty;
    }

    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public TmEventTypes Types { get; set; }
    public TmEventImportances Importances { get; set; }
    public string TmAddrList { get; set; } = string.Empty;
    public List<Guid> NoteTagIds { get; set; } = new();
    public List<int> StatusClassIdList { get; set; } = new();
    public bool ExcludeFromReserve { get; set; }
    public bool HasNoteComment { get; set; }
    public bool HasNoteTime { get; set; }
    public List<TmUserActionCategory> UserActionCategoriesList { get; set; } = new();
    public List<string> EquipmentList { get; set; } = new();
    public TmEventSource SelectedEventsSource { get; set; }

    public bool HasEquipmentFilter => EquipmentList.Count > 0;

    public IReadOnlyList<TmEventTypes> TypesToShow { get; } =
    [
        TmEventTypes.StatusChange, TmEventTypes.Alarm, TmEventTypes.Control, TmEventTypes.Acknowledge,
        TmEventTypes.ManualStatusSet, TmEventTypes.ManualAnalogSet, TmEventTypes.FlagsChange, TmEventTypes.TextMessages
    ];

    public IReadOnlyList<TmEventImportances> ImportancesToShow { get; } =
    [
        TmEventImportances.Importance0, TmEventImportances.Importance1,
        TmEventImportances.Importance2, TmEventImportances.Importance3
    ];

    /// <summary>
    /// Every user action category except None, in ascending value order as Enum.GetValues returns
    /// them.
    /// </summary>
    public IReadOnlyList<TmUserActionCategory> UserActionsToShow { get; } =
        Enum.GetValues<TmUserActionCategory>().Where(c => c != TmUserActionCategory.None).ToList();

    /// <summary>
    /// Set once by the constructor and sorted by name.
    /// </summary>
    public IReadOnlyList<TmClassStatus> StatusClassesToShow { get; }

    public IReadOnlyList<EventSourceViewModel> EventSourceViewModels { get; } =
    [
        new() { Value = TmEventSource.Union, Title = L.EventsArchive__Filter_SourceUnion },
        new() { Value = TmEventSource.TmEvents, Title = L.EventsArchive__Filter_SourceTmEvents },
        new() { Value = TmEventSource.UserActions, Title = L.EventsArchive__Filter_SourceUserActions },
    ];

    /// <summary>
    /// The status classes are sorted by name once. A fresh context then supplies every filter's
    /// starting value, the same values that ClearConfig restores.
    /// </summary>
    public EventsFilterConfig(IEnumerable<TmClassStatus> statusClasses, UserSettingsDto userSettings)
    {
        StatusClassesToShow = statusClasses.OrderBy(c => c.Name).ToList();
        SetFromContext(new EventsArchiveContext());
    }

    /// <summary>
    /// XOR flips only the bits of the given value, so toggling a type that is already set clears
    /// it. A composite value flips each of its bits separately.
    /// </summary>
    public void ToggleType(TmEventTypes type) => Types ^= type;
    public void SelectAllTypes() => Types = TmEventTypes.Any;
    public void ClearAllTypes() => Types = TmEventTypes.None;

    public void ToggleImportance(TmEventImportances importance) => Importances ^= importance;
    public void SelectAllImportances() => Importances = TmEventImportances.All;
    public void ClearAllImportances() => Importances = TmEventImportances.None;

    public void ToggleUserActionCategory(TmUserActionCategory category) => Toggle(UserActionCategoriesList, category);
    /// <summary>
    /// Builds a new list, so later toggles change this filter and leave the option list as it is.
    /// </summary>
    public void SelectAllUserActionsCategories() => UserActionCategoriesList = UserActionsToShow.ToList();
    public void ClearAllUserActionCategories() => UserActionCategoriesList.Clear();

    public void ToggleStatusClass(int classId) => Toggle(StatusClassIdList, classId);
    /// <summary>
    /// Selects the id of every class offered, in the same name order as the classes.
    /// </summary>
    public void SelectAllClasses() => StatusClassIdList = StatusClassesToShow.Select(c => c.Id).ToList();
    public void ClearAllClasses() => StatusClassIdList.Clear();

    public void ToggleNoteTagId(Guid tagId) => Toggle(NoteTagIds, tagId);
    public void ToggleNoteCommentFilter() => HasNoteComment = !HasNoteComment;
    public void ToggleNoteTimeFilter() => HasNoteTime = !HasNoteTime;
    public void ToggleExcludeFromReserve() => ExcludeFromReserve = !ExcludeFromReserve;

    /// <summary>
    /// At 14:37 this gives 14:00:00 to 14:59:59. The end is the last whole second of the hour, so
    /// the range is inclusive at both ends.
    /// </summary>
    public void SetFilterCurrentHour()
    {
        var now = DateTime.Now;
        StartTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
        EndTime = StartTime.Value.AddHours(1).AddSeconds(-1);
    }

    public void SetFilterPreviousHour()
    {
        var now = DateTime.Now;
        // At 14:37 this gives 13:00:00 to 13:59:59. Shortly after midnight, AddHours moves the
        // start back to 23:00 of the previous day.
        StartTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(-1);
        EndTime = StartTime.Value.AddHours(1).AddSeconds(-1);
    }

    public void SetFilterToday()
    {
        StartTime = DateTime.Today;
        // From midnight to 23:59:59 of the local date.
        EndTime = DateTime.Today.AddDays(1).AddSeconds(-1);
    }

    public void SetFilterYesterday()
    {
        StartTime = DateTime.Today.AddDays(-1);
        // From yesterday's midnight to one second before today's.
        EndTime = DateTime.Today.AddSeconds(-1);
    }

    /// <summary>Back to the defaults: yesterday and today, every type and importance, nothing else.</summary>
    public void ClearConfig() => SetFromContext(new EventsArchiveContext());

    /// <summary>
    /// Every list is copied, so toggling or clearing here leaves the passed context's lists as they
    /// were.
    /// </summary>
    public void SetFromContext(EventsArchiveContext context)
    {
        StartTime = context.StartTime;
        EndTime = context.EndTime;
        Types = context.Types;
        Importances = context.Importances;
        TmAddrList = context.TmAddrList;
        NoteTagIds = context.NoteTagIds.ToList();
        StatusClassIdList = context.StatusClassIdList.ToList();
        ExcludeFromReserve = context.ExcludeFromReserve;
        HasNoteComment = context.HasNoteComment;
        HasNoteTime = context.HasNoteTime;
        UserActionCategoriesList = context.UserActionCategoriesList.ToList();
        EquipmentList = context.EquipmentList.ToList();
        SelectedEventsSource = context.SelectedEventsSource;
    }

    /// <summary>
    /// Returns copies of the lists, so the returned context keeps this state while editing goes on.
    /// </summary>
    public EventsArchiveContext ToContext() => new()
    {
        StartTime = StartTime,
        EndTime = EndTime,
        Types = Types,
        Importances = Importances,
        TmAddrList = TmAddrList,
        NoteTagIds = NoteTagIds.ToList(),
        StatusClassIdList = StatusClassIdList.ToList(),
        ExcludeFromReserve = ExcludeFromReserve,
        HasNoteComment = HasNoteComment,
        HasNoteTime = HasNoteTime,
        UserActionCategoriesList = UserActionCategoriesList.ToList(),
        EquipmentList = EquipmentList.ToList(),
        SelectedEventsSource = SelectedEventsSource,
    };

    /// <summary>
    /// Gives the same values as ToContext under the API's names: the user action categories become
    /// Categories and the selected source becomes Source.
    /// </summary>
    public TmEventFilter ToTmEventFilter() => new()
    {
        StartTime = StartTime,
        EndTime = EndTime,
        Types = Types,
        Importances = Importances,
        TmAddrList = TmAddrList,
        ExcludeFromReserve = ExcludeFromReserve,
        HasNoteComment = HasNoteComment,
        HasNoteTime = HasNoteTime,
        NoteTagIds = NoteTagIds.ToList(),
        StatusClassIdList = StatusClassIdList.ToList(),
        Categories = UserActionCategoriesList.ToList(),
        Source = SelectedEventsSource,
        EquipmentList = EquipmentList.ToList(),
    };

    /// <summary>
    /// Removes the item if present, otherwise adds it. Remove drops only the first match, so a list
    /// holding a value twice keeps one copy after a toggle.
    /// </summary>
    private static void Toggle<T>(List<T> list, T item)
    {
        if (!list.Remove(item))
        {
            list.Add(item);
        }
    }
}
