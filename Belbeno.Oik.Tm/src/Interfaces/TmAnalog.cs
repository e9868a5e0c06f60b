/*
 * An analog point that holds a value, unit, precision, raw code, tech parameters and regulation
 * kind, and derives alarm levels and the regulation flag from the flags kept by the base. A change
 * to Value, Unit or Precision raises notices for both value strings through OnValueStringChanged.
 * DerivedFromFlags adds the alarm and regulation names to the base list of flag-derived names. The
 * Fake methods print any number the way this analog prints its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// A TM analog (ТИ): value with unit and precision, alarm levels from flags, tech parameters.
  /// </summary>
  public class TmAnalog : TmTag
  {
    /// <summary>
    /// Also used by TmAccum for values and loads that have not been read yet.
    /// </summary>
    public const string UnknownValueString = "???";

    private float _value;
    private string _unit = string.Empty;
    private byte _precision = 3;
    private TmAnalogTechParameters _techParameters;
    private TmTeleregulation _teleregulation;
    private int _code;

    public TmAnalog(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public TmAnalog(int ch, int rtu, int point) : base(new TmAddr(TmType.Analog, ch, rtu, point))
    {
    }

    public float Value
    {
      get => _value;
      set
      {
        if (Set(ref _value, value))
        {
          OnValueStringChanged();
        }
      }
    }

    public string Unit
    {
      get => _unit;
      set
      {
        // Unit is part of ValueWithUnitString, so a unit change refreshes both strings. A null
        // unit is stored as empty, and WithUnit treats empty as no unit.
        if (Set(ref _unit, value ?? string.Empty))
        {
          OnValueStringChanged();
        }
      }
    }

    /// <summary>Digits after the point in value strings.</summary>
    public byte Precision
    {
      get => _precision;
      set
      {
        if (Set(ref _precision, value))
        {
          OnValueStringChanged();
        }
      }
    }

    public TmAnalogTechParameters TechParameters
    {
      get => _techParameters;
      set => Set(ref _techParameters, value);
    }

    public TmTeleregulation Teleregulation
    {
      get => _teleregulation;
      set
      {
        // HasTeleregulation is computed from this property, so its notice is raised here by hand.
        if (Set(ref _teleregulation, value))
        {
          OnPropertyChanged(nameof(HasTeleregulation));
        }
      }
    }

    /// <summary>Raw code of the analog (ADC code).</summary>
    public int Code
    {
      get => _code;
      set => Set(ref _code, value);
    }

    /// <summary>The analog can be regulated: its regulation kind is set, or the server flags it (StatusAps).</summary>
    public bool HasTeleregulation => Teleregulation != TmTeleregulation.None || HasFlag(TmFlags.StatusAps);

    public bool IsAlarmLevel1 => HasFlag(TmFlags.LevelA);
    public bool IsAlarmLevel2 => HasFlag(TmFlags.LevelB);
    public bool IsAlarmLevel3 => HasFlag(TmFlags.LevelC);
    public bool IsAlarmLevel4 => HasFlag(TmFlags.LevelD);

    /// <summary>The value with the analog's precision; "???" until a value is read.</summary>
    public string ValueString => IsInit ? FakeValueString(Value) : UnknownValueString;

    public string ValueWithUnitString => WithUnit(ValueString);

    public override string ValueToDisplay => ValueWithUnitString;

    public string ValueStringWithPrecision(int precision) =>
      IsInit ? FakeValueString(Value, precision) : UnknownValueString;

    public string ValueStringWithFormat(string format) =>
      IsInit ? FakeValueStringWithFormat(Value, format) : UnknownValueString;

    /// <summary>Any value printed as this analog prints its own.</summary>
    public string FakeValueString(float value) => FakeValueString(value, Precision);

    /// <summary>
    /// Invariant culture always gives a point as separator. Example: 230.46 with precision 1 prints
    /// "230.5"; precisions outside 0..15 are clamped.
    /// </summary>
    public string FakeValueString(float value, int precision) =>
      value.ToString("F" + Math.Clamp(precision, 0, 15), CultureInfo.InvariantCulture);

    /// <summary>
    /// A null or empty format falls back to the analog's precision. Otherwise the .NET format
    /// string is used, e.g. "0.#" turns 5 into "5".
    /// </summary>
    public string FakeValueStringWithFormat(float value, string format) =>
      string.IsNullOrEmpty(format) ? FakeValueString(value) : value.ToString(format, CultureInfo.InvariantCulture);

    public string FakeValueWithUnitString(float value) => WithUnit(FakeValueString(value));

    public void UpdateValueFromRecord(TmAnalogRecord record)
    {
      Value = record.Value;
      Flags = record.Flags;
      ChangeTime = record.ChangeTime;
      IsInit = true;
      // Raised even if Value was unchanged, because ValueString also depends on IsInit.
      OnValueStringChanged();
    }

    private string WithUnit(string valueString) =>
      string.IsNullOrEmpty(Unit) ? valueString : $"{valueString} {Unit}";

    private void OnValueStringChanged()
    {
      OnPropertyChanged(nameof(ValueString));
      OnPropertyChanged(nameof(ValueWithUnitString));
    }

    protected override IEnumerable<string> DerivedFromFlags()
    {
      // The base names come first, so this list extends the base one rather than replacing it.
      foreach (var name in base.DerivedFromFlags()) yield return name;
      yield return nameof(IsAlarmLevel1);
      yield return nameof(IsAlarmLevel2);
      yield return nameof(IsAlarmLevel3);
      yield return nameof(IsAlarmLevel4);
      yield return nameof(HasTeleregulation);
    }
  }
}
