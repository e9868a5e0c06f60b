/*
 * Represents one status point on top of the shared TmTag state. It turns the raw value, S2 bits
 * and flags into the booleans and caption a display binds to. Values arrive through
 * UpdateValueFromDatagram or UpdateValueFromRecord, which write Status, S2Flags, Flags and
 * ChangeTime and then mark the tag initialized. Each setter raises notices for its derived
 * properties only when Set returns true, and DerivedFromFlags names the properties computed from
 * Flags. Captions start at the defaults and can be set.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A TM status (ТС): value 0/1, normal position, S2 flags and captions from its class.
  /// </summary>
  public class TmStatus : TmTag
  {
    public const string DefaultCaptionOn = "ВКЛ";
    public const string DefaultCaptionOff = "ОТКЛ";
    public const string DefaultCaptionBreak = "ОБРЫВ";
    public const string DefaultCaptionMalfunction = "НЕИСПР";
    public const string DefaultCaptionIntermediate = "ПРОМ";

    private ushort _status;
    /// <summary>
    /// -1 marks that no normal position is set; HasNormalStatus accepts only 0 and 1.
    /// </summary>
    private short _normalStatus = -1;
    private TmS2Flags _s2Flags;
    private int _importance;

    public TmStatus(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public TmStatus(int ch, int rtu, int point) : base(new TmAddr(TmType.Status, ch, rtu, point))
    {
    }

    public ushort Status
    {
      get => _status;
      set
      {
        // Dependent properties are notified only when Set returns true, that is when the value
        // actually changed.
        if (Set(ref _status, value))
        {
          OnPropertyChanged(nameof(IsOn));
          OnPropertyChanged(nameof(IsOff));
          OnPropertyChanged(nameof(StatusCaption));
        }
      }
    }

    /// <summary>Normal position: 0 or 1, -1 when none is set.</summary>
    public short NormalStatus
    {
      get => _normalStatus;
      set
      {
        if (Set(ref _normalStatus, value))
        {
          OnPropertyChanged(nameof(HasNormalStatus));
          OnPropertyChanged(nameof(IsNormalStatusOn));
          OnPropertyChanged(nameof(IsNormalStatusOff));
        }
      }
    }

    public TmS2Flags S2Flags
    {
      get => _s2Flags;
      set
      {
        if (Set(ref _s2Flags, value))
        {
          OnPropertyChanged(nameof(IsBreak));
          OnPropertyChanged(nameof(IsMalfunction));
          OnPropertyChanged(nameof(IsIntermediate));
          OnPropertyChanged(nameof(IsS2Failure));
          OnPropertyChanged(nameof(StatusCaption));
        }
      }
    }

    /// <summary>
    /// Only this property itself is notified; nothing in this class derives from it.
    /// </summary>
    public int Importance
    {
      get => _importance;
      set => Set(ref _importance, value);
    }

    public string CaptionOn { get; set; } = DefaultCaptionOn;
    public string CaptionOff { get; set; } = DefaultCaptionOff;
    public string CaptionCommandOn { get; set; } = "Включить";
    public string CaptionCommandOff { get; set; } = "Отключить";
    public string CaptionBreak { get; set; } = DefaultCaptionBreak;
    public string CaptionMalfunction { get; set; } = DefaultCaptionMalfunction;
    public string CaptionIntermediate { get; set; } = DefaultCaptionIntermediate;

    public string Flag1Name { get; set; }
    public string Flag2Name { get; set; }
    public string Flag3Name { get; set; }
    public string Flag4Name { get; set; }
    public string CaptionFlag1On { get; set; }
    public string CaptionFlag1Off { get; set; }
    public string CaptionFlag2On { get; set; }
    public string CaptionFlag2Off { get; set; }
    public string CaptionFlag3On { get; set; }
    public string CaptionFlag3Off { get; set; }
    public string CaptionFlag4On { get; set; }
    public string CaptionFlag4Off { get; set; }

    /// <summary>Names of the four custom flags from the status class; null where the class names none.</summary>
    public Dictionary<TmFlags, string> CustomFlagNames { get; } = new Dictionary<TmFlags, string>();

    /// <summary>
    /// A value other than 0 or 1 is neither on nor off, and StatusCaption then shows CaptionOff.
    /// </summary>
    public bool IsOn => Status == 1;
    public bool IsOff => Status == 0;

    public bool HasNormalStatus => NormalStatus == 0 || NormalStatus == 1;
    public bool IsNormalStatusOn => NormalStatus == 1;
    public bool IsNormalStatusOff => NormalStatus == 0;

    public bool IsBreak => (S2Flags & TmS2Flags.Break) != 0;
    public bool IsMalfunction => (S2Flags & TmS2Flags.Malfunction) != 0;
    public bool IsIntermediate => (S2Flags & TmS2Flags.Intermediate) != 0;
    public bool IsS2Failure => IsBreak || IsMalfunction;

    public bool HasTelecontrol => HasFlag(TmFlags.TmCtrlPresent);
    public bool IsAps => HasFlag(TmFlags.StatusAps);

    /// <summary>A drawout device racked out for maintenance: custom flag 1 of its status.</summary>
    public bool IsDrawoutUnderMaintenance => HasFlag(TmFlags.Status_1);

    /// <summary>A drawout device in test position: custom flag 2 of its status.</summary>
    public bool IsDrawoutUnderCheckup => HasFlag(TmFlags.Status_2);

    /// <summary>
    /// IsFlag1 and IsFlag2 read the same bits as IsDrawoutUnderMaintenance and
    /// IsDrawoutUnderCheckup.
    /// </summary>
    public bool IsFlag1 => HasFlag(TmFlags.Status_1);
    public bool IsFlag2 => HasFlag(TmFlags.Status_2);
    public bool IsFlag3 => HasFlag(TmFlags.Status_3);
    public bool IsFlag4 => HasFlag(TmFlags.Status_4);

    /// <summary>The caption of the present state: S2 states first, then on/off.</summary>
    public string StatusCaption
    {
      get
      {
        // The order decides ties: with Break and Malfunction both set, CaptionBreak wins, and any
        // S2 state hides the on/off value.
        if (IsBreak) return CaptionBreak;
        if (IsMalfunction) return CaptionMalfunction;
        if (IsIntermediate) return CaptionIntermediate;
        return IsOn ? CaptionOn : CaptionOff;
      }
    }

    /// <summary>The state for display: its caption, "???" until a value is read.</summary>
    public override string ValueToDisplay => IsInit ? StatusCaption : TmAnalog.UnknownValueString;

    /// <summary>
    /// Gives the caption a given value would have, ignoring S2 flags; any value other than 1 shows
    /// CaptionOff.
    /// </summary>
    public string FakeStateString(int status) => status == 1 ? CaptionOn : CaptionOff;

    public string GetCustomFlagName(TmFlags flag)
    {
      // A dictionary entry wins even when its value is null; only a missing key falls back to the
      // FlagN properties. Flags other than Status_1..Status_4 give null.
      if (CustomFlagNames.TryGetValue(flag, out var name)) return name;
      return flag switch
      {
        TmFlags.Status_1 => Flag1Name,
        TmFlags.Status_2 => Flag2Name,
        TmFlags.Status_3 => Flag3Name,
        TmFlags.Status_4 => Flag4Name,
        _ => null,
      };
    }

    public string GetCustomFlagName(int flagNumber)
    {
      // Numbers outside 1..4 give null.
      return flagNumber switch
      {
        1 => GetCustomFlagName(TmFlags.Status_1),
        2 => GetCustomFlagName(TmFlags.Status_2),
        3 => GetCustomFlagName(TmFlags.Status_3),
        4 => GetCustomFlagName(TmFlags.Status_4),
        _ => null,
      };
    }

    /// <summary>
    /// Takes the value from a relay datagram ("CM", type 0x8100): uint16 status at offset 14,
    /// uint16 S2 at 16, uint32 flags at 18.
    /// </summary>
    public void UpdateValueFromDatagram(ReadOnlySpan<byte> datagram)
    {
      // 22 bytes is the end of the flags field (offset 18 plus 4). A shorter datagram is ignored
      // and leaves every value unchanged.
      if (datagram.Length < 22) return;
      Status = BinaryPrimitives.ReadUInt16LittleEndian(datagram.Slice(14));
      S2Flags = (TmS2Flags)BinaryPrimitives.ReadUInt16LittleEndian(datagram.Slice(16));
      Flags = (TmFlags)BinaryPrimitives.ReadUInt32LittleEndian(datagram.Slice(18));
      // The change time is the local time of receipt; it is not read from the datagram.
      ChangeTime = DateTime.Now;
      // Marked initialized last, so ValueToDisplay switches from the unknown string to a caption
      // only after the value fields are written.
      IsInit = true;
    }

    public void UpdateValueFromRecord(TmStatusRecord record)
    {
      // The int is narrowed to ushort. Under default unchecked arithmetic, -1 becomes 65535, which
      // is neither on nor off.
      Status = (ushort)record.Status;
      S2Flags = record.S2Flags;
      Flags = record.Flags;
      // A null time in the record is kept as null.
      ChangeTime = record.ChangeTime;
      IsInit = true;
    }

    protected override IEnumerable<string> DerivedFromFlags()
    {
      // Extends the base names with the properties of this class that read Flags through HasFlag;
      // a new property of that kind belongs in this list.
      foreach (var name in base.DerivedFromFlags()) yield return name;
      yield return nameof(HasTelecontrol);
      yield return nameof(IsAps);
      yield return nameof(IsDrawoutUnderMaintenance);
      yield return nameof(IsDrawoutUnderCheckup);
      yield return nameof(IsFlag1);
      yield return nameof(IsFlag2);
      yield return nameof(IsFlag3);
      yield return nameof(IsFlag4);
    }
  }
}
