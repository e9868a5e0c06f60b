using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>Period and step of an analog history request; step 0 takes the raw points.</summary>
  public class TmAnalogRetroFilter
  {
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int Step { get; set; }

    public TmAnalogRetroFilter(DateTime timeStart, DateTime timeEnd, int? step = null)
    {
      StartTime = timeStart;
      EndTime = timeEnd;
      Step = step ?? 0;
    }

    /// <summary>Times as text in the Russian short form, e.g. "01.12.2017 10:00".</summary>
    public TmAnalogRetroFilter(string timeStart, string timeEnd, int? step = null)
      : this(DateTime.Parse(timeStart, RuCulture), DateTime.Parse(timeEnd, RuCulture), step)
    {
    }

    private static readonly System.Globalization.CultureInfo RuCulture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    public bool IsConform(DateTime time) => time >= StartTime && time <= EndTime;
  }

  /// <summary>Period and step of a status history request.</summary>
  public class TmStatusRetroFilter
  {
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int Step { get; set; }

    public TmStatusRetroFilter(DateTime startTime, DateTime endTime, int step = 0)
    {
      StartTime = startTime;
      EndTime = endTime;
      Step = step;
    }
  }
}
