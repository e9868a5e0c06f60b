/*
 * Provides a dropdown picker for a date-time range bound to the StartDate and EndDate parameters.
 * Opening the dropdown copies the parameters into private working fields, splitting each value
 * into a date and a time of day, and the two calendars and two time inputs edit only those fields.
 * OK puts date and time back together and raises StartDateChanged then EndDateChanged, while
 * Cancel copies the parameters back and closes. The header shows the parameters, not the working
 * fields, so it changes only after the parent passes new values back.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class DateTimeSpanPicker : ComponentBase
{
	[Parameter]
	public DateTime? StartDate { get; set; }

	[Parameter]
	public EventCallback<DateTime?> StartDateChanged { get; set; }

	[Parameter]
	public DateTime? EndDate { get; set; }

	[Parameter]
	public EventCallback<DateTime?> EndDateChanged { get; set; }

	[Parameter(CaptureUnmatchedValues = true)]
	public Dictionary<string, object>? AdditionalAttributes { get; set; }

	[Parameter]
	public string Title { get; set; } = string.Empty;

	private bool _isDropdownOpen = false;
	/// <summary>
	/// The two calendars start one month apart, and OnBackwards and OnForward shift both together
	/// so they stay side by side.
	/// </summary>
	private DateTime _calendarStart = DateTime.Today;
	private DateTime _calendarEnd = DateTime.Today.AddMonths(1);
	/// <summary>
	/// True once a start day has been clicked and the next click is meant to set the end; OnOpen,
	/// OnCancel and a completed range reset it.
	/// </summary>
	private bool _isFirstSelected;

	/// <summary>
	/// Times of day kept apart from _startDate and _endDate, which hold only dates while the
	/// dropdown is open; OnOk adds them back.
	/// </summary>
	private TimeSpan _selectedStartTime;
	private TimeSpan _selectedEndTime;

	private DateTime? _startDate;
	private DateTime? _endDate;

	/// <summary>
	/// Only the "class" entry of the captured attributes is used, on the outer div; any other
	/// unmatched attribute is not rendered.
	/// </summary>
	private string ExtraClasses =>
		AdditionalAttributes?.TryGetValue("class", out var classObj) ?? false ? classObj.ToString() ?? string.Empty : string.Empty;

	/// <summary>
	/// Preview of the working range inside the popup, using the default DateTime formatting of the
	/// current culture; empty when the date is unset.
	/// </summary>
	private string SelectedStartText => _startDate is DateTime dt ? $"{dt + _selectedStartTime}" : "";
	private string SelectedEndText => _endDate is DateTime dt ? $"{dt + _selectedEndTime}" : "";
	private string SelectedSpanText => SelectedStartText + " - " + SelectedEndText;

	/// <summary>
	/// Header text built from the committed parameters in dd.MM.yyyy HH:mm:ss form; shows "-"
	/// unless both ends are set.
	/// </summary>
	private string SelectedSpan
	{
		get
		{
			if (StartDate != null && EndDate != null)
				return $"{StartDate:dd.MM.yyyy HH:mm:ss} - {EndDate:dd.MM.yyyy HH:mm:ss}";
			else
				return "-";
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", ExtraClasses);

		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "relative flex flex-col w-fit text-text-color");

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "flex h-8 w-full justify-between bg-property-grid-input-bg rounded");
		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", "flex px-4.5 flex-grow items-center truncate text-base cursor-pointer");
		builder.OpenElement(8, "span");
		builder.AddContent(9, SelectedSpan);
		builder.CloseElement();
		builder.CloseElement();
		builder.OpenElement(11, "button");
		builder.AddAttribute(12, "class",
			"flex justify-center items-center rounded-r h-full min-w-[50px] max-w-[50px] " +
			"bg-property-grid-button-bg active:bg-property-grid-button-active-bg " +
			"hover:bg-property-grid-button-hover-bg disabled:bg-property-grid-button-disabled-bg focus:outline-none");
		builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
		builder.OpenComponent<BelbenoSvgIcon>(14);
		builder.AddComponentParameter(15, "class", "fill-svg-fill");
		builder.AddComponentParameter(16, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.Calendar);
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();

		// Fixed layer covering the viewport while the popup is open; a click outside the popup
		// lands here and only closes it, leaving the working fields as they are until OnOpen
		// reloads them.
		builder.OpenElement(18, "div");
		builder.AddAttribute(19, "class", "fixed " + (_isDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0");
		builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _isDropdownOpen = false));
		builder.CloseElement();

		builder.OpenElement(22, "div");
		builder.AddAttribute(23, "class",
			"z-10 p-7 top-1 left-1 w-max rounded absolute " + (_isDropdownOpen ? "block" : "hidden") +
			" group-disabled:collapse shadow-[0_3px_6px_rgba(0,0,0,0.3)] bg-popup-bg");

		builder.OpenElement(24, "div");
		builder.AddAttribute(25, "class", "flex mb-4");
		// The left calendar shows _calendarStart with only the backward step and the right one
		// shows _calendarEnd with only the forward step; both send clicks to Select and highlight
		// the same working range.
		builder.OpenComponent<DatepickerCalendar>(26);
		builder.AddComponentParameter(27, "StartDate", _calendarStart);
		builder.AddComponentParameter(28, "SelectedStartDate", _startDate);
		builder.AddComponentParameter(29, "SelectedEndDate", _endDate);
		builder.AddComponentParameter(30, "Selected", EventCallback.Factory.Create<DateTime>(this, Select));
		builder.AddComponentParameter(31, "BackwardsClicked", EventCallback.Factory.Create(this, OnBackwards));
		builder.AddComponentParameter(32, "VisibleStepDirections", DatepickerCalendar.StepDirection.Backwards);
		builder.AddComponentParameter(33, "class", "mr-3.5");
		builder.CloseComponent();
		builder.OpenComponent<DatepickerCalendar>(35);
		builder.AddComponentParameter(36, "StartDate", _calendarEnd);
		builder.AddComponentParameter(37, "SelectedStartDate", _startDate);
		builder.AddComponentParameter(38, "SelectedEndDate", _endDate);
		builder.AddComponentParameter(39, "VisibleStepDirections", DatepickerCalendar.StepDirection.Forward);
		builder.AddComponentParameter(40, "Selected", EventCallback.Factory.Create<DateTime>(this, Select));
		builder.AddComponentParameter(41, "ForwardClicked", EventCallback.Factory.Create(this, OnForward));
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenElement(43, "div");
		builder.AddAttribute(44, "class", "flex mb-2");
		builder.OpenComponent<DatepickerTimeInputWithLabel>(45);
		builder.AddComponentParameter(46, "Label", L.DatepickerTimeInput__From);
		builder.AddComponentParameter(47, "Time", _selectedStartTime);
		builder.AddComponentParameter(48, "TimeChanged", EventCallback.Factory.Create<TimeSpan>(this, value => _selectedStartTime = value));
		builder.CloseComponent();
		builder.OpenElement(50, "div");
		builder.AddAttribute(51, "class", "flex items-center justify-center self-end w-6 h-5");
		builder.OpenComponent<BelbenoSvgIcon>(52);
		builder.AddComponentParameter(53, "class", "fill-[#d3d3d3]");
		builder.AddComponentParameter(54, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.LongArrowRight);
		builder.CloseComponent();
		builder.CloseElement();
		builder.OpenComponent<DatepickerTimeInputWithLabel>(56);
		builder.AddComponentParameter(57, "Label", L.DatepickerTimeInput__To);
		builder.AddComponentParameter(58, "Time", _selectedEndTime);
		builder.AddComponentParameter(59, "TimeChanged", EventCallback.Factory.Create<TimeSpan>(this, value => _selectedEndTime = value));
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenElement(61, "div");
		builder.AddAttribute(62, "class", "flex justify-between");
		builder.OpenElement(63, "div");
		builder.AddAttribute(64, "class", "flex flex-col w-[290px] h-10 bg-white text-xs rounded-sm px-2 py-1");
		builder.OpenElement(65, "span");
		builder.AddAttribute(66, "class", "text-[#3B3939]");
		builder.AddContent(67, L.Datepicker__SelectedTimeSpan);
		builder.CloseElement();
		builder.OpenElement(69, "span");
		builder.AddAttribute(70, "class", "text-black");
		builder.AddContent(71, SelectedSpanText);
		builder.CloseElement();
		builder.CloseElement();
		builder.OpenElement(73, "div");
		builder.AddAttribute(74, "class", "flex self-end");
		builder.OpenComponent<ButtonPopupIcon>(75);
		builder.AddComponentParameter(76, "class", "mr-2");
		builder.AddComponentParameter(77, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.Ok);
		builder.AddComponentParameter(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
		builder.AddComponentParameter(79, "Label", L.Button__Ok);
		builder.CloseComponent();
		builder.OpenComponent<ButtonPopupCancel>(81);
		builder.AddComponentParameter(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
		builder.AddComponentParameter(83, "Label", L.Button__Cancel);
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Discards edits by copying the parameters back into the working fields and closing.
	/// </summary>
	private void OnCancel()
	{
		_startDate = StartDate;
		_endDate = EndDate;
		_isDropdownOpen = false;
		_isFirstSelected = false;
	}

	/// <summary>
	/// Two-click range selection. The first click starts a new range and clears the end. After
	/// that, clicking the start day again makes a one-day range ending at 23:59:59 but still waits
	/// for an end click; an earlier day moves the start; a later day sets the end and finishes.
	/// Example: start on the 10th, clicking the 7th moves the start there, then clicking the 12th
	/// gives 7th to 12th and the next click starts over.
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
	/// Each date gets its time added back, e.g. the 14th plus 08:30 gives the 14th at 08:30; an
	/// unset date is reported as null. Both callbacks are awaited before the dropdown closes.
	/// </summary>
	private async Task OnOk()
	{
		await StartDateChanged.InvokeAsync(_startDate is DateTime dt ? dt + _selectedStartTime : default(DateTime?));
		await EndDateChanged.InvokeAsync(_endDate is DateTime ed ? ed + _selectedEndTime : default(DateTime?));
		_isDropdownOpen = false;
	}

	/// <summary>
	/// Keeps two adjacent months visible, e.g. March and April become February and March.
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

	/// <summary>
	/// Splits each parameter into a date and a time of day, so 08:30 on some day becomes that day
	/// at midnight plus 08:30. A missing start time defaults to midnight and a missing end time to
	/// 23:59:59, so a new range covers whole days.
	/// </summary>
	private void OnOpen()
	{
		_startDate = StartDate?.Date ?? StartDate;
		_endDate = EndDate?.Date ?? EndDate;
		_selectedStartTime = StartDate?.TimeOfDay ?? TimeSpan.Zero;
		_selectedEndTime = EndDate?.TimeOfDay ?? new TimeSpan(23, 59, 59);
		_isFirstSelected = false;
		_isDropdownOpen = true;
	}
}
