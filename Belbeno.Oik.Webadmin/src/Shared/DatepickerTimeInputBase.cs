/*
 * Time-of-day entry split into hours, minutes and seconds fields, bound through Time and
 * TimeChanged. Each input handler parses and clamps its own field, then raises TimeChanged with a
 * new TimeSpan that keeps the other two parts of the current Time. Typing two characters in hours
 * or minutes moves focus to the next field. After each render, a pending select request clicks the
 * focused field through JS interop. On the first render, non-numeric input is blocked on all three
 * fields by their generated ids.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Shared;

public class DatepickerTimeInputBase : ComponentBase
{
    protected bool HoursFocused;
    protected bool MinutesFocused;
    protected bool SecondsFocused;
    /// <summary>
    /// OnAfterRenderAsync clears this after it sends one click, so each request selects at most one
    /// field.
    /// </summary>
    protected bool SelectNeeded;
    protected ElementReference HoursRef;
    protected ElementReference MinutesRef;
    protected ElementReference SecondsRef;

    [Inject]
    public IJsInterop JsInterop { get; set; } = default!;

    [Parameter]
    public TimeSpan Time { get; set; }

    [Parameter]
    public EventCallback<TimeSpan> TimeChanged { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected string ExtraClasses
    {
        get
        {
            if (
                AdditionalAttributes != null
                && AdditionalAttributes.TryGetValue("class", out object? extra)
            )
                return extra.ToString() ?? string.Empty;

            return string.Empty;
        }
    }

    /// <summary>
    /// These are new per instance, so the ids given to PreventNonNumericInput differ between
    /// pickers on the same page.
    /// </summary>
    protected Guid HoursId = Guid.NewGuid();
    protected Guid MinutesId = Guid.NewGuid();
    protected Guid SecondsId = Guid.NewGuid();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The fields are checked in hours, minutes, seconds order; the first focused field takes
        // the request and clears SelectNeeded, so the later checks are skipped.
        if (HoursFocused && SelectNeeded)
        {
            await JsInterop.ClickElement(HoursRef);
            SelectNeeded = false;
        }

        if (MinutesFocused && SelectNeeded)
        {
            await JsInterop.ClickElement(MinutesRef);
            SelectNeeded = false;
        }

        if (SecondsFocused && SelectNeeded)
        {
            await JsInterop.ClickElement(SecondsRef);
            SelectNeeded = false;
        }

        // Input filtering is attached only once, after the elements first exist in the rendered
        // page.
        if (!firstRender) return;

        await JsInterop.PreventNonNumericInput($"{HoursId}", false);
        await JsInterop.PreventNonNumericInput($"{MinutesId}", false);
        await JsInterop.PreventNonNumericInput($"{SecondsId}", false);
    }

    protected async Task OnHoursInput(ChangeEventArgs args)
    {
        if (args.Value is not string val)
            return;

        // Two or more characters count as a full entry, so focus moves to minutes before the value
        // is applied.
        if (val.Length > 1)
        {
            await MinutesRef.FocusAsync();
        }

        int hours;

        // Empty or unparsable text becomes 0, and values above 23 clamp to 23; for example, "30"
        // gives 23.
        if (val.Length == 0)
            hours = 0;
        else if (!int.TryParse(val, out int input))
            hours = 0;
        else
            hours = input > 23 ? 23 : input;

        // This only raises the change; Time itself updates when the parent passes the new value
        // back in.
        await TimeChanged.InvokeAsync(new TimeSpan(hours, Time.Minutes, Time.Seconds));
    }

    protected async Task OnMinutesInput(ChangeEventArgs args)
    {
        if (args.Value is not string val)
            return;

        if (val.Length > 1)
        {
            await SecondsRef.FocusAsync();
        }

        int minutes;
        if (val.Length == 0)
            minutes = 0;
        else if (!int.TryParse(val, out int input))
            minutes = 0;
        else
            minutes = input > 59 ? 59 : input;

        await TimeChanged.InvokeAsync(new TimeSpan(Time.Hours, minutes, Time.Seconds));
    }

    protected async Task OnSecondsInput(ChangeEventArgs args)
    {
        if (args.Value is not string val)
            return;

        // Seconds is the last field, so focus does not move; clamping matches minutes, so "75"
        // becomes 59.
        int seconds;
        if (val.Length == 0)
            seconds = 0;
        else if (!int.TryParse(val, out int input))
            seconds = 0;
        else
            seconds = input > 59 ? 59 : input;

        await TimeChanged.InvokeAsync(new TimeSpan(Time.Hours, Time.Minutes, seconds));
    }
}
