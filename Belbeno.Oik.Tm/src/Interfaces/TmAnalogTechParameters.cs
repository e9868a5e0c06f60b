/*
 * A plain holder for an analog's range, nominal value and optional alarm and warning limits, plus
 * alarm and no-transmit flags. Each limit is nullable, so a side can be left without a limit.
 */
namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Tech parameters of an analog: range, nominal and the alarm/warning setpoints.
  /// </summary>
  public class TmAnalogTechParameters
  {
    public float Min { get; set; }
    public float Max { get; set; }
    public float Nominal { get; set; }
    public float? MinAlarm { get; set; }
    public float? MinWarning { get; set; }
    public float? MaxWarning { get; set; }
    public float? MaxAlarm { get; set; }
    public bool HasAlarm { get; set; }
    public bool NoTransmit { get; set; }
    public string NoTransmitDesc { get; set; }

    public TmAnalogTechParameters()
    {
    }

    /// <summary>
    /// NoTransmitDesc is not a parameter here, so it stays null unless it is set afterwards.
    /// </summary>
    public TmAnalogTechParameters(float min, float max, float nominal,
                                  float? minAlarm, float? minWarning, float? maxWarning, float? maxAlarm,
                                  bool hasAlarm, bool noTransmit)
    {
      Min = min;
      Max = max;
      Nominal = nominal;
      MinAlarm = minAlarm;
      MinWarning = minWarning;
      MaxWarning = maxWarning;
      MaxAlarm = maxAlarm;
      HasAlarm = hasAlarm;
      NoTransmit = noTransmit;
    }
  }
}
