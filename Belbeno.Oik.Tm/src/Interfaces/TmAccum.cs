/*
 * An accumulator point that keeps a value, a load, a unit and a precision, and raises
 * property-change notices for the text forms built from them. UpdateValueFromRecord copies a
 * server record into the point and marks it initialised; until then every text form reads "???".
 * Numbers are printed in invariant culture, with the precision clamped to 0..15 digits.
 */
using System;
using System.Globalization;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A TM accumulator (ТИИ): an integrated value with unit and precision.
  /// </summary>
  public class TmAccum : TmTag
  {
    private float _value;
    private float _load;
    private string _unit = string.Empty;
    private byte _precision = 3;

    public TmAccum(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public TmAccum(int ch, int rtu, int point) : base(new TmAddr(TmType.Accum, ch, rtu, point))
    {
    }

    public float Value
    {
      get => _value;
      set
      {
        // The text forms are computed properties, so their notices are raised here by hand, and
        // only when Set reports a change.
        if (Set(ref _value, value))
        {
          OnPropertyChanged(nameof(ValueString));
          OnPropertyChanged(nameof(ValueWithUnitString));
        }
      }
    }

    /// <summary>Load (the value's rate) as the server reports it.</summary>
    public float Load
    {
      get => _load;
      set
      {
        if (Set(ref _load, value))
        {
          OnPropertyChanged(nameof(LoadString));
        }
      }
    }

    public string Unit
    {
      get => _unit;
      set => Set(ref _unit, value ?? string.Empty);
    }

    public byte Precision
    {
      get => _precision;
      set => Set(ref _precision, value);
    }

    public string ValueString => IsInit ? Format(Value, Precision) : TmAnalog.UnknownValueString;

    public string ValueWithUnitString => string.IsNullOrEmpty(Unit) ? ValueString : $"{ValueString} {Unit}";

    public override string ValueToDisplay => ValueWithUnitString;

    public string LoadToDisplay => string.IsNullOrEmpty(Unit) ? LoadString : $"{LoadString} {Unit}";

    public string LoadString => IsInit ? Format(Load, Precision) : TmAnalog.UnknownValueString;

    public string ValueStringWithPrecision(int precision) =>
      IsInit ? Format(Value, precision) : TmAnalog.UnknownValueString;

    public string ValueStringWithFormat(string format) =>
      !IsInit ? TmAnalog.UnknownValueString
      : string.IsNullOrEmpty(format) ? ValueString
      : Value.ToString(format, CultureInfo.InvariantCulture);

    public void UpdateValueFromRecord(TmAccumRecord record)
    {
      Value = record.Value;
      Load = record.Load;
      Flags = record.Flags;
      ChangeTime = record.ChangeTime;
      // ValueString depends on IsInit as well as on Value, so its notices are raised again after
      // IsInit is set, even when Value itself did not change.
      IsInit = true;
      OnPropertyChanged(nameof(ValueString));
      OnPropertyChanged(nameof(ValueWithUnitString));
    }

    /// <summary>
    /// Example: value 12.3456 with precision 2 prints "12.35". A precision of 20 is clamped to 15,
    /// and a negative one to 0.
    /// </summary>
    private static string Format(float value, int precision) =>
      value.ToString("F" + Math.Clamp(precision, 0, 15), CultureInfo.InvariantCulture);
  }
}
