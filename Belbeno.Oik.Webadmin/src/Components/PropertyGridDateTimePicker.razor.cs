/*
 * Holds a date and time the user edits in a popup and reports the result only on OK.
 * OnParametersSet copies Value into the pending _selectedDate and _selectedTime until the calendar
 * or time input edits them, which clears _shouldSet so later parameter updates leave the edits
 * alone. OK combines the pending date with the pending time, raises ValueChanged and resumes
 * syncing; Cancel restores the date from Value. After the first render a JavaScript bounds check
 * on the popup's id decides whether the popup opens above or below the control.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

/// <summary>
/// Date and time picker whose popup holds a calendar and a time input; changes are reported through
/// ValueChanged only when OK is pressed.
/// </summary>
public class PropertyGridDateTimePicker : ComponentBase
{
    [Inject]
    public IJsInterop JsInterop { get; set; } = null!;

    [Parameter]
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Generated per instance so that several pickers on one page get distinct DOM ids for the
    /// popup and its bounds check.
    /// </summary>
    private readonly Guid _id = Guid.NewGuid();
    private bool _isDropdownOpen;
    private TimeSpan _selectedTime = default;
    /// <summary>
    /// Pending date shown in the calendar; it can differ from Value while the popup is open and is
    /// only reported on OK.
    /// </summary>
    private DateTime? _selectedDate;
    /// <summary>
    /// The calendar month starts at today, not at Value, and only the arrow handlers move it.
    /// </summary>
    private DateTime _calendarStart = DateTime.Today;
    /// <summary>
    /// Set once after the first render and never re-evaluated, so the direction stays fixed even if
    /// the control later moves on the page.
    /// </summary>
    private bool _shouldOpenUpwards;
    /// <summary>
    /// While false, incoming Value updates don't overwrite a date or time picked in the open popup;
    /// set back to true after OK or Cancel.
    /// </summary>
    private bool _shouldSet = true;

    [Parameter]
    public DateTime? Value { get; set; }
    
    [Parameter]
    public EventCallback<DateTime?> ValueChanged { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Only the "class" entry of the captured attributes is read here and appended to the root
    /// element's classes; a null ToString result falls back to an empty string.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out var classAttribute)
        ? classAttribute.ToString() ?? string.Empty
        : string.Empty;

    /// <summary>
    /// When opening upwards the popup sits above the control, so the control keeps rounded bottom
    /// corners and squares the top edge that meets the popup, and the reverse when it opens
    /// downwards.
    /// </summary>
    private string ControlRounding => _shouldOpenUpwards ? "rounded-b" : "rounded-t";

    private string ButtonRounding => _shouldOpenUpwards ? "rounded-br" : "rounded-tr";

    protected override void OnParametersSet()
    {
        // Skipped while the user has unconfirmed edits, so a parent re-render with an unchanged or
        // different Value does not discard them.
        if (!_shouldSet)
            return;
        
        _selectedDate = Value;
        // A null Value gives a time of 00:00:00.
        _selectedTime = Value?.TimeOfDay ?? default;
    }

    /// <summary>
    /// Element position can only be measured after the first render; the extra render then applies
    /// the upward or downward popup layout.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        // The popup's id is looked up on the page, which is why the popup element is always
        // rendered.
        _shouldOpenUpwards = await JsInterop.IsOutOfBounds(_id.ToString());
        // The flag changes after rendering and outside an event handler, so a render has to be
        // requested explicitly.
        StateHasChanged();
    }

    private async Task OnOk()
    {
        // Adding a TimeSpan to a null DateTime? gives null, so OK with no date selected reports
        // null whatever time is entered.
        await ValueChanged.InvokeAsync(_selectedDate?.Date + _selectedTime);
        _isDropdownOpen = false;
        // Syncing resumes, but the pending fields only take the new Value when the parent next
        // sets parameters.
        _shouldSet = true;
    }

    private void OnBackwards()
    {
        // AddMonths clamps the day: starting on 31 January, forward gives 28 or 29 February, and a
        // further step forward gives the 28th or 29th of March, not the 31st.
        _calendarStart = _calendarStart.AddMonths(-1);
        StateHasChanged();
    }

    private void OnForward()
    {
        _calendarStart = _calendarStart.AddMonths(1);
        StateHasChanged();
    }
    
    private void OnCancel()
    {
        // Only the date is reverted; the entered time keeps its current value.
        _selectedDate = Value;
        // Cleared even though the time is not reverted, so the next parameter update overwrites
        // the kept time with Value's time.
        _shouldSet = true;

        _isDropdownOpen = false;
    }

    private void Select(DateTime dateTime)
    {
        // Cleared on every pick, so from this point OnParametersSet stops copying Value into the
        // pending fields.
        _shouldSet = false;
        _selectedDate = dateTime;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col w-[296px] text-text-color " + ExtraClasses);

        builder.OpenElement(2, "div");
        // While the popup is open only the corners away from the popup are rounded; closed, all
        // corners are.
        builder.AddAttribute(3, "class", "flex h-8 pl-4.5 w-full justify-between bg-property-grid-input-bg " + (_isDropdownOpen ? ControlRounding : "rounded"));

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-grow items-center truncate text-base cursor-pointer");
        builder.OpenElement(6, "span");
        // Both null and DateTime.MinValue (default) are shown as "-".
        builder.AddContent(7, Value.HasValue && Value.Value != default
            ? $"{Value:dd.MM.yyyy HH:mm:ss}"
            : "-");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(8, "\n\n        ");

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "flex justify-center items-center \n                           h-full min-w-[50px] max-w-[50px]\n                           " + (_isDropdownOpen ? ButtonRounding : "rounded-r") + "\n                           bg-property-grid-button-bg\n                           active:bg-property-grid-button-active-bg\n                           hover:bg-property-grid-button-hover-bg\n                           disabled:bg-property-grid-button-disabled-bg\n                           focus:outline-none");
        builder.AddAttribute(11, "disabled", !Enabled);
        // Opening only sets the flag; pending date and time are not reset, so a pick left after a
        // backdrop close is shown again on reopen.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isDropdownOpen = true; }));
        builder.OpenComponent<BelbenoSvgIcon>(13);
        builder.AddComponentParameter(14, "class", "fill-svg-fill");
        builder.AddComponentParameter(15, "Icon", BelbenoSvgIcons.Calendar);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n    ");

        // Full-screen transparent layer behind the popup; clicking it closes the popup without
        // reverting the selection, unlike Cancel.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "fixed " + (_isDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isDropdownOpen = false; }));
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n\n    ");

        builder.OpenElement(21, "div");
        // Same id that OnAfterRenderAsync passes to IsOutOfBounds.
        builder.AddAttribute(22, "id", _id);
        // "collapse" hides the popup but keeps the element in the DOM, so the id used for the
        // bounds check stays resolvable.
        builder.AddAttribute(23, "class", "absolute w-max z-10 px-8 py-6\n                transform \n                " + (_shouldOpenUpwards ? "-translate-y-full rounded-t shadow-[0_0_6px_rgba(0,0,0,0.3)]" : "translate-y-8 rounded-b shadow-[0_3px_6px_rgba(0,0,0,0.3)]") + "\n                bg-popup-bg\n                " + (_isDropdownOpen ? "visible" : "collapse"));

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "mb-4");
        builder.OpenComponent<DatepickerCalendar>(26);
        builder.AddComponentParameter(27, "StartDate", _calendarStart);
        builder.AddComponentParameter(28, "SelectedStartDate", _selectedDate);
        // Selecting a day only stores the date; the time is kept separately and joined with it in
        // OnOk.
        builder.AddComponentParameter(29, "Selected", EventCallback.Factory.Create<DateTime>(this, Select));
        builder.AddComponentParameter(30, "BackwardsClicked", EventCallback.Factory.Create(this, OnBackwards));
        builder.AddComponentParameter(31, "ForwardClicked", EventCallback.Factory.Create(this, OnForward));
        builder.AddComponentParameter(32, "VisibleStepDirections", DatepickerCalendar.StepDirection.Both);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(33, "\n\n        ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "mb-4.5");
        builder.OpenComponent<DatepickerTimeInput>(36);
        builder.AddComponentParameter(37, "Label", L.DatepickerTimeInput__Time);
        builder.AddComponentParameter(38, "Time", _selectedTime);
        // Time edits also block parameter syncing, so a typed time survives parent re-renders
        // until OK or Cancel.
        builder.AddComponentParameter(39, "TimeChanged", EventCallback.Factory.Create<TimeSpan>(this, value => { _selectedTime = value; _shouldSet = false; }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(40, "\n\n        ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "flex justify-end");
        builder.OpenComponent<ButtonPopupIcon>(43);
        builder.AddComponentParameter(44, "class", "mr-2");
        builder.AddComponentParameter(45, "Icon", BelbenoSvgIcons.Ok);
        builder.AddComponentParameter(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
        builder.AddComponentParameter(47, "Label", L.Button__Ok);
        builder.CloseComponent();
        builder.AddMarkupContent(48, "\n            ");
        builder.OpenComponent<ButtonPopupCancel>(49);
        builder.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddComponentParameter(51, "Label", L.Button__Cancel);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }
}
