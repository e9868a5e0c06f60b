/*
 * A TM status (two-state) point with its S2 flags, class, importance, normal state, state captions
 * and up to four named extra flags. Values arrive from DTOs or records and go through SetValue,
 * which sets the state, flags, S2 flags and time and marks the point initialised.
 * UpdateInfoFromDto supplies the captions and the names of the extra flags. StatusCaption and the
 * Flag*Status members turn this state into the text that is shown.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public class TmStatus : TmTag
{
    /// <summary>
    /// The start value of -1 keeps both IsOn and IsOff false until a first value arrives.
    /// </summary>
    private int _status = -1;
    private TmS2Flags _s2Flags;

    public int Status
    {
        get => _status;
        set => SetPropertyValueAndRefresh(ref _status, value);
    }

    public TmS2Flags S2Flags
    {
        get => _s2Flags;
        set => SetPropertyValueAndRefresh(ref _s2Flags, value);
    }

    public int ClassId { get; set; }
    public int Importance { get; set; }
    /// <summary>0 off, 1 on; other: none.</summary>
    public int NormalStatus { get; set; } = -1;

    public string CaptionOff { get; set; } = "ОТКЛ";
    public string CaptionOn { get; set; } = "ВКЛ";
    public string CaptionBreak { get; set; } = "ОБРЫВ";
    public string CaptionMalfunction { get; set; } = "НЕИСПР";
    public string CaptionCommandOn { get; set; } = "Включить";
    public string CaptionCommandOff { get; set; } = "Отключить";
    public string InvalidStatusCaption { get; set; } = "???";

    /// <summary>Per extra flag 1-4: name, caption when off, caption when on.</summary>
    private readonly string[][] _customFlags = new string[4][];

    public bool IsOn => Status == 1;
    public bool IsOff => Status == 0;
    public bool IsBreak => (S2Flags & TmS2Flags.Break) != 0;
    public bool IsMalfunction => (S2Flags & TmS2Flags.Malfunction) != 0;
    public bool IsIntermediate => (S2Flags & TmS2Flags.Intermediate) != 0;
    public bool IsS2Failure => IsBreak || IsMalfunction;
    public bool HasNormalStatus => NormalStatus is 0 or 1;
    public bool IsNormalStatusOn => NormalStatus == 1;
    public bool IsNormalStatusOff => NormalStatus == 0;
    public bool HasTelecontrol => HasFlag(TmFlags.TmCtrlPresent);
    public bool IsAps => HasFlag(TmFlags.StatusAps);
    public bool IsFlag1 => HasFlag(TmFlags.LevelA);
    public bool IsFlag2 => HasFlag(TmFlags.LevelB);
    public bool IsFlag3 => HasFlag(TmFlags.LevelC);
    public bool IsFlag4 => HasFlag(TmFlags.LevelD);
    public bool IsDrawoutUnderMaintenance => IsFlag1;
    public bool IsDrawoutUnderCheckup => IsFlag2;

    public string StatusCaption
    {
        get
        {
            // The checks run in order: no value or Invalid comes first, then Break, then
            // Malfunction. After that, any state other than 1, not only 0, reads as CaptionOff.
            if (!IsInit || IsInvalid) return InvalidStatusCaption;
            if (IsBreak) return CaptionBreak;
            if (IsMalfunction) return CaptionMalfunction;
            return IsOn ? CaptionOn : CaptionOff;
        }
    }

    public TmStatus(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public TmStatus(int ch, int rtu, int point) : base(new TmAddr(TmType.Status, ch, rtu, point))
    {
    }

    /// <summary>The two-bit state of a status with its S2 flags, coded as the lookups filter by it.</summary>
    public enum StatusS2
    {
        /// <summary>
        /// These codes differ from Status: on is 2 here but 1 in Status, and off is 1 here but 0
        /// there.
        /// </summary>
        Break = 0,
        Off = 1,
        IsOn = 2,
        Malfunction = 3,
    }

    /// <summary>
    /// Only a single LevelA..LevelD flag maps to 1..4. A combination or any other flag gives 0, and
    /// the getters then return null.
    /// </summary>
    private static int FlagNumber(TmFlags flag) => flag switch
    {
        TmFlags.LevelA => 1,
        TmFlags.LevelB => 2,
        TmFlags.LevelC => 3,
        TmFlags.LevelD => 4,
        _ => 0,
    };

    public string GetCustomFlagName(TmFlags flag) => GetCustomFlagName(FlagNumber(flag));

    public string GetCustomFlagStatus(TmFlags flag) => GetCustomFlagStatus(FlagNumber(flag));

    /// <summary>
    /// Returns null when the number is outside 1..4 or the info answer has not supplied that flag.
    /// </summary>
    public string GetCustomFlagName(int flagNumber) =>
        flagNumber is >= 1 and <= 4 ? _customFlags[flagNumber - 1]?[0] : null;

    /// <summary>The caption of the extra flag's present state.</summary>
    public string GetCustomFlagStatus(int flagNumber)
    {
        if (flagNumber is < 1 or > 4) return null;
        var flag = _customFlags[flagNumber - 1];
        // The range check above means the default arm can only be 4.
        var isRaised = flagNumber switch { 1 => IsFlag1, 2 => IsFlag2, 3 => IsFlag3, _ => IsFlag4 };
        // Each entry holds the name, the off caption and the on caption, in that order: with
        // LevelB set, flag 2 gives its third string, otherwise its second.
        return flag is null ? null : isRaised ? flag[2] : flag[1];
    }

    public string Flag1Status => GetCustomFlagStatus(1);
    public string Flag2Status => GetCustomFlagStatus(2);
    public string Flag3Status => GetCustomFlagStatus(3);
    public string Flag4Status => GetCustomFlagStatus(4);

    public static TmStatus CreateFromDto(TmStatusDto dto)
    {
        var status = new TmStatus(ParseAddr(dto.TmAddr, TmType.Status));
        status.UpdateFromDto(dto);
        return status;
    }

    /// <summary>From an entry of the TM tree's list of one RTU, which gives the point alone.</summary>
    public static TmStatus CreateFromDto(TmStatusDto dto, int channelId, int rtuId)
    {
        var status = new TmStatus(new TmAddr(TmType.Status, channelId, rtuId, dto.TmAddrPoint));
        status.UpdateFromDto(dto);
        return status;
    }

    public static TmStatus CreateFromFullDto(SharedTmStatusDto dto) => CreateFromDto(dto);

    public void UpdateFromDto(TmStatusDto dto)
    {
        Name = dto.Name;
        ValueToDisplay = dto.ValueToDisplay ?? string.Empty;
        // The value is set first. The full DTO then supplies class, importance and normal state; a
        // plain DTO leaves them unchanged, and a null class id becomes 0.
        SetValue(dto.Status, dto.Flags, dto.S2Flags, dto.ChangeTime);
        if (dto is SharedTmStatusDto full)
        {
            ClassId = full.ClassId ?? 0;
            Importance = full.Importance;
            NormalStatus = full.NormalStatus;
        }
    }

    public void UpdateInfoFromDto(TmInfoResponse.StatusDto dto)
    {
        ClassId = dto.ClassId;
        Name = dto.Name;
        Importance = dto.Importance;
        NormalStatus = dto.NormalStatus;
        // Captions are taken only when at least four arrive, in the order off, on, break,
        // malfunction. Any extra ones are ignored, and a shorter array keeps the current captions.
        if (dto.Captions is { Length: >= 4 })
        {
            CaptionOff = dto.Captions[0];
            CaptionOn = dto.Captions[1];
            CaptionBreak = dto.Captions[2];
            CaptionMalfunction = dto.Captions[3];
        }
        // Each extra flag is replaced as sent, so a flag the answer leaves null loses its name and
        // captions.
        _customFlags[0] = dto.Flag1;
        _customFlags[1] = dto.Flag2;
        _customFlags[2] = dto.Flag3;
        _customFlags[3] = dto.Flag4;
        // The captions, class, importance and flag entries are plain members that raise nothing,
        // so Refresh is called once at the end.
        Refresh();
    }

    public void UpdateValueFromDto(TmValuesResponse.StatusDto dto) =>
        SetValue(dto.Status, dto.Flags, dto.S2Flags, dto.ChangeTime);

    public void UpdateValueFromRetroDto(TmValuesResponse.StatusDto dto) => UpdateValueFromDto(dto);

    /// <summary>
    /// A record carries no S2 flags, so the current ones are kept when the state is unchanged and
    /// cleared when it changes. For example, state 1 with Break and a record with 1 keeps Break,
    /// while a record with 0 clears it. Status is read as an argument, before SetValue overwrites
    /// it.
    /// </summary>
    public void UpdateValueFromRecord(TmStatusRecord record) =>
        SetValue(record.Status, (int)record.Flags, Status == record.Status ? (int)S2Flags : 0, record.ChangeTime);

    private void SetValue(int status, int flags, int s2Flags, DateTime? changeTime)
    {
        Status = status;
        Flags = (TmFlags)flags;
        S2Flags = (TmS2Flags)s2Flags;
        ChangeTime = changeTime;
        IsInit = true;
    }
}
