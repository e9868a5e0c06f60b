/*
 * A TM accumulator (counter) point: a float value with unit and precision, filled by the factories
 * and Update methods from several API answers and from compact records, and printed as text. Every
 * value path ends in SetValue, which also takes the flags and the change time and marks the tag
 * initialised; the info path sets only name, unit and precision.
 */
using System.Globalization;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public class TmAccum : TmTag
{
    private float _value;

    public float Value
    {
        get => _value;
        set => SetPropertyValueAndRefresh(ref _value, value);
    }

    public string Unit { get; set; } = string.Empty;
    public int Precision { get; set; } = 3;

    /// <summary>
    /// Fixed-point text with Precision clamped to 0..15 in the invariant culture: 12.5 at precision
    /// 3 gives "12.500", and precision 40 prints 15 digits. Before any value, or with the Invalid
    /// flag, the text is "???".
    /// </summary>
    public string ValueString => IsInit && !IsInvalid
        ? Value.ToString("F" + Math.Clamp(Precision, 0, 15), CultureInfo.InvariantCulture)
        : "???";

    /// <summary>The value as the counter's load (with its unit).</summary>
    public string LoadString => string.IsNullOrEmpty(Unit) ? ValueString : $"{ValueString} {Unit}";

    public string ValueWithUnitString => LoadString;

    public string ValueStringWithPrecision(int precision) => IsInit && !IsInvalid
        ? Value.ToString("F" + Math.Clamp(precision, 0, 15), CultureInfo.InvariantCulture)
        : "???";

    /// <summary>
    /// An empty or null format falls back to ValueString and so to Precision.
    /// </summary>
    public string ValueStringWithFormat(string format) => !(IsInit && !IsInvalid) ? "???"
        : string.IsNullOrEmpty(format) ? ValueString
        : Value.ToString(format, CultureInfo.InvariantCulture);

    public TmAccum(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public static TmAccum CreateFromDto(TmAccumDto dto)
    {
        // An address that does not parse becomes the accum at 0:0:0 rather than an error.
        var accum = new TmAccum(ParseAddr(dto.TmAddr, TmType.Accum));
        accum.UpdateFromDto(dto);
        return accum;
    }

    /// <summary>From an entry of the TM tree's list of one RTU, which gives the point alone.</summary>
    public static TmAccum CreateFromDto(TmAccumDto dto, int channelId, int rtuId)
    {
        var accum = new TmAccum(new TmAddr(TmType.Accum, channelId, rtuId, dto.TmAddrPoint));
        accum.UpdateFromDto(dto);
        return accum;
    }

    public void UpdateFromDto(TmAccumDto dto)
    {
        Name = dto.Name;
        Unit = dto.Unit ?? string.Empty;
        ValueToDisplay = dto.ValueToDisplay ?? string.Empty;
        SetValue(dto.Value, dto.Flags, dto.ChangeTime);
    }

    public void UpdateInfoFromDto(TmInfoResponse.AccumDto dto)
    {
        Name = dto.Name;
        Unit = dto.Unit ?? string.Empty;
        Precision = dto.Precision;
        // Unit and Precision are plain auto-properties that raise nothing themselves, so Refresh
        // is called here.
        Refresh();
    }

    public void UpdateValueFromDto(TmValuesResponse.AccumDto dto) => SetValue(dto.Value, dto.Flags, dto.ChangeTime);

    public void UpdateValueFromRetroDto(TmValuesResponse.AccumDto dto) => UpdateValueFromDto(dto);

    public void UpdateValueFromRecord(TmAccumRecord record) => SetValue(record.Value, (int)record.Flags, record.ChangeTime);

    private void SetValue(float value, int flags, DateTime? changeTime)
    {
        Value = value;
        Flags = (TmFlags)flags;
        ChangeTime = changeTime;
        // IsInit is set only here, so the value texts stay "???" until the first value update
        // runs.
        IsInit = true;
    }
}
