/*
 * Shows a datetime-local input holding RetroModeTime in the minute format that control uses, and
 * reports each parseable change through RetroModeTimeChanged. The close button is reported through
 * OnClose. The parent owns both the time and the visibility; this component keeps no state of its
 * own.
 */
using System.Globalization;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// The retro mode panel: the moment the scheme shows (to the minute), changed by the user, and a
/// close button that leaves retro mode. Nothing shows while it is not visible.
/// </summary>
[Authorize]
public class SchemeRetroFilter : ComponentBase
{
    private const string InputFormat = "yyyy-MM-ddTHH:mm";

    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public DateTime RetroModeTime { get; set; }
    [Parameter] public EventCallback<DateTime> RetroModeTimeChanged { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden, the component adds nothing to the render tree.
        if (!IsVisible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-2 rounded shadow border bg-popup-bg flex items-center space-x-2");

        builder.OpenElement(2, "span");
        builder.AddContent(3, L.SchemeSvg__RetroMode_FilterTitle);
        builder.CloseElement();

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "datetime-local");
        builder.AddAttribute(6, "class", "k-input");
        // Seconds are dropped on display: a time of 14:05:37 shows as 14:05, and a value sent back
        // from the input has zero seconds.
        builder.AddAttribute(7, "value", RetroModeTime.ToString(InputFormat, CultureInfo.InvariantCulture));
        // An empty or unparseable value, such as one carrying seconds, fails TryParseExact and
        // sends nothing, so the parent's time stays as it was. A parsed time has an unspecified
        // Kind.
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            DateTime.TryParseExact(e.Value?.ToString(), InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                ? RetroModeTimeChanged.InvokeAsync(time)
                : Task.CompletedTask));
        builder.CloseElement();

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "class", "k-button k-button-flat k-rounded-md k-button-md");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.AddContent(13, "✕");
        builder.CloseElement();

        builder.CloseElement();
    }
}
