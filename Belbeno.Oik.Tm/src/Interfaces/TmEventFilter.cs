/*
 * Holds the criteria of an events-journal query and tests single TM events and user actions
 * against them; each empty criterion lets everything through. Callers build the filter with a
 * constructor and fill its lists directly or through the Ensure and AddTmAddr helpers. They then
 * call IsConform per record, with the period checked separately by IsConformTime. The two
 * IsConform overloads apply different subsets: TM events ignore categories, and user actions
 * ignore types, status classes and channels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Filter of the events journal. An empty criterion (None flags, empty list, null collection)
  /// does not restrict.
  /// </summary>
  public class TmEventFilter
  {
    public TmEventFilter()
    {
    }

    public TmEventFilter(DateTime? startTime, DateTime? endTime)
    {
      StartTime = startTime;
      EndTime = endTime;
    }

    /// <summary>Times as text in the invariant short form, e.g. "01.12.2017".</summary>
    public TmEventFilter(string startTime, string endTime)
      : this(ParseTime(startTime), ParseTime(endTime))
    {
    }

    /// <summary>
    /// Uses the same parsing as the two-string constructor, so a time that does not parse throws
    /// before the types are set.
    /// </summary>
    public TmEventFilter(string startTime, string endTime, TmEventTypes types, TmEventImportances importances)
      : this(startTime, endTime)
    {
      Types = types;
      Importances = importances;
    }

    public TmEventFilter(DateTime? startTime, DateTime? endTime, TmEventTypes types, TmEventImportances importances = TmEventImportances.None)
      : this(startTime, endTime)
    {
      Types = types;
      Importances = importances;
    }

    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// Defaults to Union (0), so both TM events and user actions can pass.
    /// </summary>
    public TmEventSource Source { get; set; }
    public TmEventTypes Types { get; set; }
    public TmEventImportances Importances { get; set; }
    public List<TmUserActionCategory> Categories { get; set; } = new List<TmUserActionCategory>();
    /// <summary>
    /// Starts as null, unlike the other lists; EnsureTmStatusClassIdList creates it.
    /// </summary>
    public List<int> TmStatusClassIdList { get; set; }
    public List<int> PlacardTypeIds { get; set; } = new List<int>();
    public List<Guid> NoteTagIds { get; set; } = new List<Guid>();
    public bool HasNoteComment { get; set; }
    public bool HasNoteTime { get; set; }
    public bool ExcludeFromReserve { get; set; }
    /// <summary>Most events to read; 0 reads all.</summary>
    public int OutputLimit { get; set; }

    /// <summary>Channel to its RTUs; a null RTU set takes the whole channel.</summary>
    public Dictionary<int, HashSet<int>> ChannelAndRtuCollection { get; set; }

    /// <summary>The chosen addresses; settable so a saved filter reads back.</summary>
    public List<TmAddr> TmAddrList { get; set; } = new List<TmAddr>();

    /// <summary>True when the filter restricts more than the period.</summary>
    public bool IsAdvanced =>
      Types != TmEventTypes.None || Importances != TmEventImportances.None ||
      Categories is { Count: > 0 } || TmStatusClassIdList is { Count: > 0 } ||
      ChannelAndRtuCollection is { Count: > 0 } || TmAddrList.Count > 0 ||
      PlacardTypeIds is { Count: > 0 } || NoteTagIds is { Count: > 0 } ||
      HasNoteComment || HasNoteTime || ExcludeFromReserve;

    /// <summary>The restrictions beyond the period as text, one per line; empty when there are none.</summary>
    public string GetAdvancedFilterString()
    {
      var lines = new List<string>();
      if (Types != TmEventTypes.None) lines.Add($"Типы: {Utils.EnumExtensions.GetDescription(Types)}");
      if (Importances != TmEventImportances.None) lines.Add($"Важность: {Utils.EnumExtensions.GetDescription(Importances)}");
      if (Categories is { Count: > 0 }) lines.Add($"Категории: {string.Join(", ", Categories.Select(c => Utils.EnumExtensions.GetDescription(c)))}");
      if (TmStatusClassIdList is { Count: > 0 }) lines.Add($"Классы ТС: {string.Join(", ", TmStatusClassIdList)}");
      if (ChannelAndRtuCollection is { Count: > 0 })
      {
        // Example: {5: null, 6: {1, 2}} gives "Каналы и КП: 5, 6:1, 6:2"; a channel with no RTU
        // set appears alone.
        lines.Add("Каналы и КП: " + string.Join(", ", ChannelAndRtuCollection.Select(kv =>
          kv.Value is { Count: > 0 } ? string.Join(", ", kv.Value.Select(rtu => $"{kv.Key}:{rtu}")) : $"{kv.Key}")));
      }
      if (TmAddrList.Count > 0) lines.Add($"Адреса: {string.Join(", ", TmAddrList)}");
      if (PlacardTypeIds is { Count: > 0 }) lines.Add($"Типы плакатов: {string.Join(", ", PlacardTypeIds)}");
      if (HasNoteComment) lines.Add("С комментарием");
      if (HasNoteTime) lines.Add("С временем заметки");
      if (ExcludeFromReserve) lines.Add("Без событий с резерва");
      return string.Join(Environment.NewLine, lines);
    }

    public Dictionary<int, HashSet<int>> EnsureChannelAndRtuCollection()
    {
      // Creates the dictionary on first use and returns the stored instance, so entries added
      // through the result stay in the filter.
      return ChannelAndRtuCollection ??= new Dictionary<int, HashSet<int>>();
    }

    public List<int> EnsureTmStatusClassIdList()
    {
      return TmStatusClassIdList ??= new List<int>();
    }

    public void AddTmAddr(TmAddr tmAddr)
    {
      // Null is ignored. An address that Contains already finds (by TmAddr equality) is not added
      // twice.
      if (tmAddr != null && !TmAddrList.Contains(tmAddr))
      {
        TmAddrList.Add(tmAddr);
      }
    }

    public void AddTmAddrRange(IEnumerable<TmAddr> tmAddrs)
    {
      foreach (var tmAddr in tmAddrs ?? Enumerable.Empty<TmAddr>())
      {
        AddTmAddr(tmAddr);
      }
    }

    public bool IsConformCategory(TmUserActionCategory category)
    {
      return Categories == null || Categories.Count == 0 || Categories.Contains(category);
    }

    public bool IsConformTmStatusClassId(int classId)
    {
      return TmStatusClassIdList == null || TmStatusClassIdList.Count == 0 || TmStatusClassIdList.Contains(classId);
    }

    public bool IsConformTime(DateTime? time)
    {
      // An event without a time passes only when the filter has no bounds at all.
      if (time == null) return StartTime == null && EndTime == null;
      // Both bounds are inclusive: with StartTime 10:00 and EndTime 11:00, times of 10:00 and
      // 11:00 pass, but 11:00:01 fails.
      return (StartTime == null || time >= StartTime) && (EndTime == null || time <= EndTime);
    }

    public bool IsConformChannelAndRtu(int ch, int rtu)
    {
      if (ChannelAndRtuCollection == null || ChannelAndRtuCollection.Count == 0) return true;
      // A listed channel with a null or empty RTU set takes every RTU, and an unlisted channel
      // fails. Example: {5: null, 6: {1, 2}} passes 5:9 and 6:2 but rejects 6:3 and 7:1.
      return ChannelAndRtuCollection.TryGetValue(ch, out var rtus) && (rtus == null || rtus.Count == 0 || rtus.Contains(rtu));
    }

    /// <summary>
    /// A TM event passes when the source takes TM events and its type, importance, status class,
    /// channel/RTU and address are among the chosen ones. Time is the caller's query.
    /// </summary>
    public bool IsConform(TmEvent ev)
    {
      if (ev == null) return false;
      // A filter limited to user actions rejects every TM event.
      if (Source == TmEventSource.UserActions) return false;
      // Types is a bit mask. Example: with StatusChange|Alarm (3), an event of type Control (4)
      // gives 0 and fails.
      if (Types != TmEventTypes.None && (Types & ev.Type) == 0) return false;
      // An importance outside 0..3 maps to None, so it fails whenever importances are chosen.
      if (Importances != TmEventImportances.None && (Importances & TmEvent.ImportanceToFlag(ev.Importance)) == 0) return false;
      if (HasNoteComment && string.IsNullOrEmpty(ev.NoteComment)) return false;
      if (HasNoteTime && ev.NoteTime == null) return false;
      if (NoteTagIds is { Count: > 0 } && (ev.NoteTagId == null || !NoteTagIds.Contains(ev.NoteTagId.Value))) return false;

      // Read once into a local, because TmEvent.TmAddr reparses on each access. It is null when
      // absent or unparsable, which fails every address-based criterion below.
      var tmAddr = ev.TmAddr;
      // Status classes apply only to status addresses: while a class list is set, any non-status
      // event fails.
      if (TmStatusClassIdList is { Count: > 0 } && (tmAddr?.Type != TmType.Status || !TmStatusClassIdList.Contains(ev.TmClassId))) return false;
      if (ChannelAndRtuCollection is { Count: > 0 } && (tmAddr == null || !IsConformChannelAndRtu(tmAddr.Ch, tmAddr.Rtu))) return false;
      // Chosen addresses match by channel, RTU and point. A chosen address of type Unknown matches
      // any type at that point; otherwise the types must agree.
      if (TmAddrList.Count > 0 && (tmAddr == null || !TmAddrList.Any(a => a.Equals(tmAddr.Ch, tmAddr.Rtu, tmAddr.Point) && (a.Type == TmType.Unknown || a.Type == tmAddr.Type)))) return false;
      return true;
    }

    /// <summary>A user action passes when the source takes user actions and its category and importance are chosen.</summary>
    public bool IsConform(TmUserAction action)
    {
      if (action == null) return false;
      // A filter limited to TM events rejects every user action.
      if (Source == TmEventSource.TmEvents) return false;
      if (!IsConformCategory(action.Category)) return false;
      if (Importances != TmEventImportances.None && (Importances & TmEvent.ImportanceToFlag(action.Importance)) == 0) return false;
      if (HasNoteComment && string.IsNullOrEmpty(action.NoteComment)) return false;
      if (HasNoteTime && action.NoteTime == null) return false;
      if (NoteTagIds is { Count: > 0 } && (action.NoteTagId == null || !NoteTagIds.Contains(action.NoteTagId.Value))) return false;
      // Unlike the TM event check, the address type is not compared here.
      if (TmAddrList.Count > 0 && (action.TmAddr == null || !TmAddrList.Any(a => a.Equals(action.TmAddr.Ch, action.TmAddr.Rtu, action.TmAddr.Point)))) return false;
      return true;
    }

    private static DateTime? ParseTime(string text)
    {
      if (string.IsNullOrWhiteSpace(text)) return null;
      // Parsed with the ru-RU culture, so "01.12.2017" is 1 December 2017. Blank text gives null
      // (an open bound), and text that does not parse throws FormatException.
      return DateTime.Parse(text, CultureInfo.GetCultureInfo("ru-RU"));
    }
  }
}
