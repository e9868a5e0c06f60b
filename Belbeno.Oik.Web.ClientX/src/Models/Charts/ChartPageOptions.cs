/*
 * Keeps the time range and view mode for a chart page. Setting SelectedSliceType recomputes
 * StartTime and EndTime for the Day and Hour slices, so any times assigned before the slice type
 * are overwritten. The step methods then shift the whole window by one slice and keep its length.
 * The timestamp properties convert the range to UTC before turning it into milliseconds.
 */
using ApexCharts;

namespace Belbeno.Oik.Web.ClientX.Models.Charts;

public class ChartPageOptions
{
    private SliceType _selectedSliceType;
    /// <summary>
    /// Tracking keeps the current range. Day or Hour resets it on every assignment, even when the
    /// value is the same as before.
    /// </summary>
    public SliceType SelectedSliceType
    {
        get => _selectedSliceType;
        set
        {
            _selectedSliceType = value;
            switch(value)
            {
                case SliceType.Day:
                    ResetToDays();
                    break;
                case SliceType.Hour:
                    ResetToHours();
                    break;
                case SliceType.Tracking:
                    break;
            }
        }
    }
    public PresentationType PresentationType { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public long StartUtcTimestamp => StartTime.ToUniversalTime().ToUnixTimeMilliseconds();
    public long EndUtcTimestamp => EndTime.ToUniversalTime().ToUnixTimeMilliseconds();
    public bool PresentationIsTable => PresentationType == PresentationType.Table;
    public bool PresentationIsChart => PresentationType == PresentationType.Chart;

    /// <summary>
    /// Defaults to 24 hr range
    /// </summary>
    public ChartPageOptions()
    {
        SelectedSliceType = SliceType.Day;
    }

    public void ResetToDays()
    {
        // The range runs from local midnight today to 23:59:59, so it covers the whole day except
        // its final second.
        StartTime = DateTime.Today;
        EndTime = StartTime.AddHours(23).AddMinutes(59).AddSeconds(59);
    }

    public void ResetToHours()
    {
        var now = DateTime.Now;
        // Subtracts the current minutes and seconds; at 14:37:12, for example, the range becomes
        // 14:00:00 to 14:59:59.
        StartTime = now.AddMinutes(-now.Minute).AddSeconds(-now.Second);
        EndTime = StartTime.AddMinutes(59).AddSeconds(59);
    }

    /// <summary>
    /// Sets a window from five minutes before the current time to five seconds after it; the slice
    /// type is not changed.
    /// </summary>
    public void ResetToFiveMinutes()
    {
        var now = DateTime.Now;
        StartTime = now.AddMinutes(-5);
        EndTime = now.AddSeconds(5);
    }

    public void StepForward()
    {
        // Tracking and any other slice type leave the range unchanged, and StepBackwards follows
        // the same rule.
        switch (SelectedSliceType)
        {
            case SliceType.Day:
                StepDayForward();
                break;
            case SliceType.Hour:
                StepHourForward();
                break;
        }
    }

    public void StepBackwards()
    {
        switch (SelectedSliceType)
        {
            case SliceType.Day:
                StepDayBackwards();
                break;
            case SliceType.Hour:
                StepHourBackwards();
                break;
        }
    }

    public void StepDayBackwards()
    {
        StartTime = StartTime.AddDays(-1);
        EndTime = EndTime.AddDays(-1);
    }

    public void StepHourBackwards()
    {
        StartTime = StartTime.AddHours(-1);
        EndTime = EndTime.AddHours(-1);
    }

    public void StepDayForward()
    {
        StartTime = StartTime.AddDays(1);
        EndTime = EndTime.AddDays(1);
    }

    public void StepHourForward()
    {
        StartTime = StartTime.AddHours(1);
        EndTime = EndTime.AddHours(1);
    }
}
