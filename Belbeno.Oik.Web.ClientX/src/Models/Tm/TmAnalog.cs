/*
 * A TM analog (measurement) point: a float value with class, unit, precision and teleregulation
 * mode. It is kept current from the full DTO, the info and values answers and the history records,
 * and printed as text. Every value update goes through SetValue, which sets the value, flags and
 * time together and marks the point initialised. The Fake* methods format any number by this
 * point's rules; the ValueString* members print its own value, or "???" when there is none.
 */
using System.Globalization;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public class TmAnalog : TmTag
{
    private float _value;

    public float Value
    {
        get => _value;
        set => SetPropertyValueAndRefresh(ref _value, value);
    }

    public int ClassId { get; set; }
    public string Unit { get; set; } = string.Empty;
    /// <summary>Digits after the decimal point.</summary>
    public byte Precision { get; set; } = 3;
    public TmTeleregulation Teleregulation { get; set; }

    /// <summary>
    /// Teleregulation counts as present whenever it is not the enum's zero value.
    /// </summary>
    public bool HasTeleregulation => Teleregulation != default;
    /// <summary>
    /// The four alarm levels read the LevelA..LevelD flags.
    /// </summary>
    public bool IsAlarmLevel1 => HasFlag(TmFlags.LevelA);
    public bool IsAlarmLevel2 => HasFlag(TmFlags.LevelB);
    public bool IsAlarmLevel3 => HasFlag(TmFlags.LevelC);
    public bool IsAlarmLevel4 => HasFlag(TmFlags.LevelD);

    /// <summary>
    /// Precision is a byte and cannot be negative, so only the upper limit of 15 is applied: a
    /// value of 7 at precision 2 prints "7.00".
    /// </summary>
    public string ValueString => IsInit && !IsInvalid
        ? Value.ToString("F" + Math.Min((int)Precision, 15), CultureInfo.InvariantCulture)
        : "???";

    public string ValueWithUnitString => string.IsNullOrEmpty(Unit) ? ValueString : $"{ValueString} {Unit}";

    public string ValueStringWithPrecision(int precision) =>
        IsInit && !IsInvalid ? FakeValueString(Value, precision) : "???";

    public string ValueStringWithFormat(string format) =>
        IsInit && !IsInvalid ? FakeValueStringWithFormat(Value, format) : "???";

    /// <summary>Any value printed as this analog prints its own.</summary>
    public string FakeValueString(float value, int precision) =>
        value.ToString("F" + Math.Clamp(precision, 0, 15), CultureInfo.InvariantCulture);

    /// <summary>
    /// An empty or null format falls back to this analog's Precision; any other format string is
    /// used as given, in the invariant culture.
    /// </summary>
    public string FakeValueStringWithFormat(float value, string format) =>
        string.IsNullOrEmpty(format) ? FakeValueString(value, Precision) : value.ToString(format, CultureInfo.InvariantCulture);

    public TmAnalog(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public TmAnalog(int ch, int rtu, int point) : base(new TmAddr(TmType.Analog, ch, rtu, point))
    {
    }

    public static TmAnalog CreateFromDto(TmAnalogDto dto)
    {
        var analog = new TmAnalog(ParseAddr(dto.TmAddr, TmType.Analog));
        analog.UpdateFromDto(dto);
        return analog;
    }

    /// <summary>From an entry of the TM tree's list of one RTU, which gives the point alone.</summary>
    public static TmAnalog CreateFromDto(TmAnalogDto dto, int channelId, int rtuId)
    {
        var analog = new TmAnalog(new TmAddr(TmType.Analog, channelId, rtuId, dto.TmAddrPoint));
        analog.UpdateFromDto(dto);
        return analog;
    }

    /// <summary>
    /// The TmAnalogDto overload handles the full DTO; its UpdateFromDto picks up the extra fields
    /// by a type test.
    /// </summary>
    public static TmAnalog CreateFromFullDto(SharedTmAnalogDto dto) => CreateFromDto(dto);

    public void UpdateFromDto(TmAnalogDto dto)
    {
        Name = dto.Name;
        Unit = dto.Unit ?? string.Empty;
        ValueToDisplay = dto.ValueToDisplay ?? string.Empty;
        // Class, precision and teleregulation exist only on the full DTO; a plain DTO leaves them
        // as they were. A null class id becomes 0.
        if (dto is SharedTmAnalogDto full)
        {
            ClassId = full.ClassId ?? 0;
            Precision = (byte)full.Precision;
            Teleregulation = (TmTeleregulation)full.Teleregulation;
        }
        SetValue(dto.Value, dto.Flags, dto.ChangeTime);
    }

    public void UpdateInfoFromDto(TmInfoResponse.AnalogDto dto)
    {
        ClassId = dto.ClassId;
        Name = dto.Name;
        Unit = dto.Unit ?? string.Empty;
        Precision = (byte)dto.Precision;
        Teleregulation = (TmTeleregulation)dto.Teleregulation;
        // Class, unit, precision and teleregulation are plain auto-properties, so Refresh is
        // called after them.
        Refresh();
    }

    public void UpdateValueFromDto(TmValuesResponse.AnalogDto dto) => SetValue(dto.Value, dto.Flags, dto.ChangeTime);

    public void UpdateValueFromRetroDto(TmValuesResponse.AnalogDto dto) => UpdateValueFromDto(dto);

    public void UpdateValueFromRecord(TmAnalogRecord record) => SetValue(record.Value, (int)record.Flags, record.ChangeTime);

    private void SetValue(float value, int flags, DateTime? changeTime)
    {
        Value = value;
        Flags = (TmFlags)flags;
        ChangeTime = changeTime;
        // IsInit is set only here; until a value update runs, the value texts stay "???".
        IsInit = true;
    }
}
