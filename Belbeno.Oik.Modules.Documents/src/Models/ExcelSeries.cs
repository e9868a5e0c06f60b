/*
 * Describes a telemetry series anchored at a starting cell and turns its Interval, in seconds,
 * into a retro query window and sampling step.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Models;

public class ExcelSeries
{
    public TmAddr TmAddr { get; }
    public ExcelSeriesType SeriesType { get; }
    public int Interval { get; }
    public int StartingRow { get; }
    public int StartingCol { get; }

    public ExcelSeries(TmAddr tmAddr, ExcelSeriesType seriesType, int interval, int startingRow, int startingCol)
    {
        TmAddr = tmAddr;
        SeriesType = seriesType;
        Interval = interval;
        StartingRow = startingRow;
        StartingCol = startingCol;
    }

    /// <summary>
    /// Picks a step by interval tier, then sets the window to end minus Interval; for Interval 3600
    /// the step is 60, the end is rounded up to the next whole minute and the start lies 3600
    /// seconds before it.
    /// </summary>
    public TmAnalogRetroFilter PrepareFilter()
    {
        int frequency = 0;
        var startTime = DateTime.Today;
        var endTime = DateTime.Now;

        if (Interval <= 60)
        {
            // Short windows sample every step and reach 5 seconds past now.
            frequency = 1;
            endTime = endTime.AddSeconds(5);
        }
        else if (Interval < 3600)
        {
            frequency = 30;
        }
        else if (Interval < 86400)
        {
            frequency = 60;
            endTime = RoundUp(endTime, TimeSpan.FromMinutes(1));
        }
        else
        {
            frequency = 1800;
            // For Interval 86400 the window is exactly today, from midnight to the next midnight,
            // since the subtraction below is skipped; a longer interval such as 172800 starts at
            // that window's end minus two days, the previous midnight.
            endTime = startTime.AddDays(1);
        }

        if (Interval != 86400)
            startTime = endTime.AddSeconds(-Interval);

        return new TmAnalogRetroFilter(startTime, endTime, frequency);
    }

    public string GetLabelFormat()
    {
        // Windows longer than an hour drop seconds from the labels.
        if (Interval > 3600)
            return "HH:mm";
        return "HH:mm:ss";
    }

    static DateTime RoundUp(DateTime dt, TimeSpan d)
    {
        // Integer ceiling on ticks: 10:15:20 rounds up to 10:16:00, and an exact minute stays as
        // it is.
        return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
    }
}
