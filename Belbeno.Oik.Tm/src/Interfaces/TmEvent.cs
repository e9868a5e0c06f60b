/*
 * Models one entry of the server's event log, with its address, acknowledgement and note fields.
 * Its importance flag, name and alias come from the 0..3 importance number through static switch
 * helpers, which filters call directly. Event equality rests only on Elix.
 */
using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// An event of the TM server's log. Importance is 0..3 (Imp0..Imp3).
  /// </summary>
  public class TmEvent
  {
    public TmEventElix Elix { get; set; }
    public int Num { get; set; }
    public DateTime? Time { get; set; }
    /// <summary>
    /// Expected to be 0..3, matching the Importance constants below; any other value maps to None,
    /// "Неизвестная" and "imp".
    /// </summary>
    public int Importance { get; set; }
    public TmEventTypes Type { get; set; }
    public string TypeString { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string StateString { get; set; } = string.Empty;
    /// <summary>Время фиксации события сервером (если отлично от времени события).</summary>
    public DateTime? FixTime { get; set; }
    public string ExplicitTypeString => TypeString;
    public string ExplicitStateString => StateString;
    public string Username { get; set; } = string.Empty;
    public string TmAddrString { get; set; } = string.Empty;
    public TmType TmAddrType { get; set; }
    public int TmAddrTma { get; set; }
    public int TmClassId { get; set; }
    public bool IsAcked { get; set; }
    public DateTime? AckTime { get; set; }
    public string AckUser { get; set; } = string.Empty;
    public string NoteComment { get; set; }
    public DateTime? NoteTime { get; set; }
    public Guid? NoteTagId { get; set; }

    /// <summary>The status as it became, for a status change event; null for other events.</summary>
    public TmStatus ChangedStatus { get; set; }

    public TmEventImportances ImportanceAsFlag => ImportanceToFlag(Importance);

    /// <summary>
    /// Parsed anew on every access. It is null when the string is empty or does not parse, so
    /// HasTmAddr can be true while this is null.
    /// </summary>
    public TmAddr TmAddr =>
      TmAddr.TryParse(TmAddrString, out var tmAddr) ? tmAddr : null;

    public bool HasTmAddr => !string.IsNullOrEmpty(TmAddrString);
    /// <summary>
    /// False both for other address types and for an address that does not parse.
    /// </summary>
    public bool HasTmStatus => TmAddr?.Type == TmType.Status;
    public bool HasTmAnalog => TmAddr?.Type == TmType.Analog;

    public const int ImportanceNormal = 0;
    public const int ImportanceSignificant = 1;
    public const int ImportanceHigh = 2;
    public const int ImportanceCritical = 3;

    public string ImportanceName => ImportanceToName(Importance);
    public string ImportanceAlias => ImportanceToAlias(Importance);

    /// <summary>
    /// Example: 2 gives Imp2 (0x4). Any value outside 0..3 gives None, which shares no bit with any
    /// chosen importance.
    /// </summary>
    public static TmEventImportances ImportanceToFlag(int importance) => importance switch
    {
      0 => TmEventImportances.Imp0,
      1 => TmEventImportances.Imp1,
      2 => TmEventImportances.Imp2,
      3 => TmEventImportances.Imp3,
      _ => TmEventImportances.None,
    };

    public static string ImportanceToName(int importance) => importance switch
    {
      0 => "Нормальная",
      1 => "Средняя",
      2 => "Высокая",
      3 => "Критическая",
      _ => "Неизвестная",
    };

    /// <summary>A short alias for styles and sounds: "imp0".."imp3".</summary>
    public static string ImportanceToAlias(int importance) =>
      importance is >= 0 and <= 3 ? $"imp{importance}" : "imp";

    /// <summary>
    /// Equality and hashing use only Elix. An event with a null Elix is unequal to every object, so
    /// such events cannot be matched or deduplicated in hash sets.
    /// </summary>
    public override bool Equals(object obj) =>
      obj is TmEvent other && Elix != null && Elix.Equals(other.Elix);

    public override int GetHashCode() => Elix?.GetHashCode() ?? 0;
  }
}
