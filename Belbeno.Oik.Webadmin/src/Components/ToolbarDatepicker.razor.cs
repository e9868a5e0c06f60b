/*
 * Renders a toolbar date-range picker. A button shows the bound dates and opens a popup with two
 * month calendars, start and end time inputs, a summary of the pending span, and OK and Cancel
 * buttons. All edits go into private working fields. OnParametersSet seeds these fields by
 * splitting each parameter into a date part and a time of day. Day clicks flow through Select,
 * which builds the range over successive clicks. OnOk recombines date and time and reports them
 * through the change callbacks, while OnCancel restores the dates from the parameters and closes
 * the popup.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class ToolbarDatepicker : ComponentBase
{
    [Parameter]
    public DateTime? StartDate { get; set; }

    [Parameter]
    public EventCallback<DateTime?> StartDateChanged { get; set; }

    [Parameter]
    public DateTime? EndDate { get; set; }

    [Parameter]
    public EventCallback<DateTime?> EndDateChanged { get; set; }

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Reads only the "class" entry of the captured attributes and appends it to the root's
    /// classes. It yields an empty string when nothing was captured or no class was given.
    /// </summary>
    private string ExtraClasses
    {
        get
        {
            if (!(AdditionalAttributes?.TryGetValue("class", out var extraClasses) ?? false))
            {
                return string.Empty;
            }

            return extraClasses.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// Adds the chosen time of day to the working date and uses the default DateTime formatting, so
    /// a date at midnight plus 08:30 prints that day at 08:30. It is empty while no date is picked.
    /// </summary>
    private string SelectedStartText => _startDate is not null ? $"{_startDate.Value + _selectedStartTime}" : "";
    private string SelectedEndText => _endDate is not null ? $"{_endDate.Value + _selectedEndTime}" : "";
    /// <summary>
    /// The separator is always added, so with nothing picked the summary reads just " - ".
    /// </summary>
    private string SelectedSpanText => SelectedStartText + " - " + SelectedEndText;

    /// <summary>
    /// Set by the first calendar click of a range. While it is set, the next click completes or
    /// adjusts the range instead of starting a new one.
    /// </summary>
    private bool _isFirstSelected;

    private bool _isDropdownOpen;
    private TimeSpan _selectedStartTime;
    private TimeSpan _selectedEndTime;

    /// <summary>
    /// Working copies hold only the date part; the times stay in the two TimeSpan fields until OnOk
    /// recombines them.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;

    /// <summary>
    /// The left calendar opens on today's month and the right one month later; the step handlers
    /// move both together so they stay one month apart.
    /// </summary>
    private DateTime _calendarStart = DateTime.Today;
    private DateTime _calendarEnd = DateTime.Today.AddMonths(1);

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders. New
    /// frames need their own unique literal rather than a computed value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var visibility = _isDropdownOpen ? "block" : "hidden";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "relative " + ExtraClasses);

        builder.OpenComponent<ButtonAnimatedIcon>(2);
        builder.AddComponentParameter(3, "Icon", BelbenoSvgIcons.Calendar);
        builder.AddComponentParameter(4, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => _isDropdownOpen = true));
        // The button face shows the bound parameters, not the working copies, formatted as
        // dd.MM.yyyy, and it stays empty unless both dates are set.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            if (StartDate.HasValue && EndDate.HasValue)
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "p-2");
                content.OpenElement(8, "span");
                content.AddContent(9, $"{StartDate:dd.MM.yyyy}");
                content.CloseElement();
                content.AddMarkupContent(10, " ");
                content.OpenElement(11, "span");
                content.AddContent(12, $"{EndDate:dd.MM.yyyy}");
                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();

        // Full-viewport backdrop under the popup. A click anywhere outside the popup lands here
        // and discards the pending dates via OnCancel.
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "fixed z-10 " + visibility + " left-0 top-0 bottom-0 right-0");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class",
            "z-10 p-7 top-1 left-1 w-max rounded absolute " + visibility +
            " group-disabled:collapse shadow-[0_3px_6px_rgba(0,0,0,0.3)] bg-popup-bg");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "flex mb-4");

        // The left calendar shows only the backward step arrow. Both calendars receive the same
        // pending range, and day clicks from either one go to Select.
        builder.OpenComponent<DatepickerCalendar>(22);
        builder.AddComponentParameter(23, "StartDate", _calendarStart);
        builder.AddComponentParameter(24, "SelectedStartDate", _startDate);
        builder.AddComponentParameter(25, "SelectedEndDate", _endDate);
        builder.AddComponentParameter(26, "Selected", EventCallback.Factory.Create<DateTime>(this, Select));
        builder.AddComponentParameter(27, "BackwardsClicked", EventCallback.Factory.Create(this, OnBackwards));
        builder.AddComponentParameter(28, "VisibleStepDirections", DatepickerCalendar.StepDirection.Backwards);
        builder.AddComponentParameter(29, "class", "mr-3.5");
        builder.CloseComponent();

        builder.OpenComponent<DatepickerCalendar>(31);
        builder.AddComponentParameter(32, "StartDate", _calendarEnd);
        builder.AddComponentParameter(33, "SelectedStartDate", _startDate);
        builder.AddComponentParameter(34, "SelectedEndDate", _endDate);
        builder.AddComponentParameter(35, "VisibleStepDirections", DatepickerCalendar.StepDirection.Forward);
        builder.AddComponentParameter(36, "Selected", EventCallback.Factory.Create<DateTime>(this, Select));
        builder.AddComponentParameter(37, "ForwardClicked", EventCallback.Factory.Create(this, OnForward));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "flex mb-2");

        // Time edits are written straight into the working times; nothing reaches the parent until
        // OK.
        builder.OpenComponent<DatepickerTimeInputWithLabel>(41);
        builder.AddComponentParameter(42, "Label", Resources.Localization.L.DatepickerTimeInput__From);
        builder.AddComponentParameter(43, "Time", _selectedStartTime);
        builder.AddComponentParameter(44, "TimeChanged",
            EventCallback.Factory.Create<TimeSpan>(this, time => _selectedStartTime = time));
        builder.CloseComponent();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "flex items-center justify-center self-end w-6 h-5");
        builder.OpenComponent<BelbenoSvgIcon>(48);
        builder.AddComponentParameter(49, "class", "fill-[#d3d3d3]");
        builder.AddComponentParameter(50, "Icon", BelbenoSvgIcons.LongArrowRight);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DatepickerTimeInputWithLabel>(52);
        builder.AddComponentParameter(53, "Label", Resources.Localization.L.DatepickerTimeInput__To);
        builder.AddComponentParameter(54, "Time", _selectedEndTime);
        builder.AddComponentParameter(55, "TimeChanged",
            EventCallback.Factory.Create<TimeSpan>(this, time => _selectedEndTime = time));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "flex justify-between");

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "flex flex-col w-[290px] h-10 bg-white text-xs rounded-sm px-2 py-1");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, "class", "text-[#3B3939]");
        builder.AddContent(63, Resources.Localization.L.Datepicker__SelectedTimeSpan);
        builder.CloseElement();
        builder.OpenElement(65, "span");
        builder.AddAttribute(66, "class", "text-black");
        builder.AddContent(67, SelectedSpanText);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "flex self-end");
        builder.OpenComponent<ButtonPopupIcon>(71);
        builder.AddComponentParameter(72, "class", "mr-2");
        builder.AddComponentParameter(73, "Icon", BelbenoSvgIcons.Ok);
        builder.AddComponentParameter(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
        builder.AddComponentParameter(75, "Label", Resources.Localization.L.Button__Ok);
        builder.CloseComponent();
        builder.AddMarkupContent(76, " ");
        builder.OpenComponent<ButtonPopupCancel>(77);
        builder.AddComponentParameter(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddComponentParameter(79, "Label", Resources.Localization.L.Button__Cancel);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on each parameter update from the parent, so a pending, unconfirmed selection is
    /// replaced by the bound values. With no start bound, the start time is midnight. With no end
    /// bound, the end time is 23:59:59, so an end date picked later covers its whole day.
    /// </summary>
    protected override void OnParametersSet()
    {
        _startDate = StartDate?.Date;
        _endDate = EndDate?.Date;
        _selectedStartTime = StartDate?.TimeOfDay ?? TimeSpan.Zero;
        _selectedEndTime = EndDate?.TimeOfDay ?? new TimeSpan(23, 59, 59);
    }

    /// <summary>
    /// Clears the click state so the next click starts a new range.
    /// </summary>
    private void OnCancel()
    {
        _startDate = StartDate?.Date;
        _endDate = EndDate?.Date;
        _isDropdownOpen = false;
        _isFirstSelected = false;
    }

    /// <summary>
    /// The first click sets the start and clears the end. After that, clicking an earlier day moves
    /// the start and keeps waiting, and clicking a later day sets the end and clears the flag. For
    /// example, clicks on the 10th, the 5th and the 12th give a range from the 5th to the 12th.
    /// </summary>
    private void Select(DateTime dateTime)
    {
        if (!_isFirstSelected)
        {
            _endDate = null;
            _startDate = dateTime;
            _isFirstSelected = true;
            return;
        }

        if (dateTime == _startDate)
        {
            // Clicking the start day again makes a one-day range ending at 23:59:59. The flag
            // stays set, so a further click is still handled as the closing click.
            _endDate = _startDate;
            _selectedEndTime = new TimeSpan(23, 59, 59);
            return;
        }

        if (dateTime < _startDate)
        {
            _endDate = null;
            _startDate = dateTime;
            return;
        }

        _endDate = dateTime;
        _isFirstSelected = false;
    }

    /// <summary>
    /// A missing date is reported as null. The start callback is awaited before the end one, and
    /// the popup closes only after both complete.
    /// </summary>
    private async Task OnOk()
    {
        await StartDateChanged.InvokeAsync(_startDate is not null ? _startDate.Value + _selectedStartTime : null);
        await EndDateChanged.InvokeAsync(_endDate is not null ? _endDate.Value + _selectedEndTime : null);
        _isDropdownOpen = false;
    }

    /// <summary>
    /// The right calendar takes the left one's month and the left moves a month earlier, keeping
    /// the two adjacent.
    /// </summary>
    private void OnBackwards()
    {
        _calendarEnd = _calendarStart;
        _calendarStart = _calendarStart.AddMonths(-1);
        StateHasChanged();
    }

    private void OnForward()
    {
        _calendarStart = _calendarEnd;
        _calendarEnd = _calendarEnd.AddMonths(1);
        StateHasChanged();
    }
}
