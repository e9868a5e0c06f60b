/*
 * Lays out one month as a Monday-first grid of whole weeks, starting on the Monday on or before
 * the first of StartDate's month. UpdateCalendar sets the month, grid origin and cell count from
 * StartDate on init and on each parameter update. The predicates then mark days against the
 * selected range, and Select passes a chosen date to the parent through Selected.
 */
namespace Belbeno.Oik.Webadmin.Components;

using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

public partial class DatepickerCalendar : ComponentBase
{
    private DateTime _firstPosition;
    private DateTime _currentMonth;
    /// <summary>
    /// Always a multiple of seven and at least 35 after UpdateCalendar runs.
    /// </summary>
    private int _cellCount = 35;

    private readonly List<string> _daysOfWeek  = [
        L.DatepickerCalendar__Monday,
        L.DatepickerCalendar__Tuesday,
        L.DatepickerCalendar__Wednesday,
        L.DatepickerCalendar__Thursday,
        L.DatepickerCalendar__Friday,
        L.DatepickerCalendar__Saturday,
        L.DatepickerCalendar__Sunday
    ];

    /// <summary>
    /// Both is the default value, so both step controls show unless the parent picks one.
    /// </summary>
    public enum StepDirection
    {
        Both,
        Forward,
        Backwards
    }

    [Parameter, EditorRequired]
    public required DateTime StartDate { get; set; }

    [Parameter]
    public StepDirection VisibleStepDirections { get; set; }

    [Parameter]
    public DateTime? SelectedStartDate { get; set; }

    [Parameter]
    public DateTime? SelectedEndDate { get; set; }

    [Parameter]
    public EventCallback<DateTime> Selected { get; set; }

    [Parameter]
    public EventCallback ForwardClicked { get; set; }

    [Parameter]
    public EventCallback BackwardsClicked { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var @class) ?? false)
        ? @class.ToString() ?? string.Empty
        : string.Empty;

    private string MonthName =>
        CultureInfo.CurrentCulture?.TextInfo.ToTitleCase(_currentMonth.ToString("MMMM", CultureInfo.CurrentCulture))
        ?? _currentMonth.ToString("MMMM", CultureInfo.InvariantCulture);

    private string ForwardVisibilityClass => VisibleStepDirections is StepDirection.Both or StepDirection.Forward
        ? "inherit"
        : "collapse";

    private string BackwardsVisibilityClass => VisibleStepDirections is StepDirection.Both or StepDirection.Backwards
        ? "inherit"
        : "collapse";

    protected override void OnInitialized() => UpdateCalendar(StartDate);

    protected override void OnParametersSet() => UpdateCalendar(StartDate);

    private async Task Select(DateTime date)
    {
        await Selected.InvokeAsync(date);
    }

    private bool IsSelected(DateTime dateTime)
    {
        // Uses exact DateTime equality, so a differing time of day prevents a match.
        return dateTime == SelectedStartDate || dateTime == SelectedEndDate;
    }

    private bool IsInSpan(DateTime dateTime)
    {
        // Lifted comparisons give false when either bound is null, and both ends are excluded.
        return dateTime > SelectedStartDate && dateTime < SelectedEndDate;
    }

    private void UpdateCalendar(DateTime startDate)
    {
        _currentMonth = new DateTime(startDate.Year, startDate.Month, 1);
        // Turns DayOfWeek (Sunday is 0) into a Monday-based index, so a month starting on Sunday
        // gives (0+6)%7 = 6.
        var offset = ((int) _currentMonth.DayOfWeek + 6) % 7;
        _firstPosition = _currentMonth.AddDays(-offset);
        // Rounds up to whole weeks: 31 days with offset 5 gives (5+31+6)/7*7 = 42.
        _cellCount = Math.Max(35, (offset + DateTime.DaysInMonth(_currentMonth.Year, _currentMonth.Month) + 6) / 7 * 7);
    }
}
