/*
 * Renders a row of six flat buttons, each showing a short symbol and a localized tooltip. A click
 * on a button goes to the matching callback parameter. BuildRenderTree gives each button one outer
 * sequence number. RenderButton wraps the button in a region, so its inner sequence numbers can
 * restart at zero without clashing with the other buttons.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// The scheme's zoom buttons: in, out, 1:1, and fit to the width, the height or the window.
/// </summary>
[Authorize]
public class SchemeZoomMenu : ComponentBase
{
    /// <summary>
    /// All six are optional; a button whose callback is left unset does nothing when clicked.
    /// </summary>
    [Parameter] public EventCallback OnZoomIn { get; set; }
    [Parameter] public EventCallback OnZoomOut { get; set; }
    [Parameter] public EventCallback OnZoom1 { get; set; }
    [Parameter] public EventCallback OnFitToWidth { get; set; }
    [Parameter] public EventCallback OnFitToHeight { get; set; }
    [Parameter] public EventCallback OnFitToWindow { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex space-x-1");
        RenderButton(builder, 2, "+", L.SchemeSvg__Zoom_Up, OnZoomIn);
        RenderButton(builder, 3, "−", L.SchemeSvg__Zoom_Down, OnZoomOut);
        RenderButton(builder, 4, "1:1", L.SchemeSvg__Zoom_1, OnZoom1);
        RenderButton(builder, 5, "↔", L.SchemeSvg__Zoom_FitToWidth, OnFitToWidth);
        RenderButton(builder, 6, "↕", L.SchemeSvg__Zoom_FitToHeight, OnFitToHeight);
        RenderButton(builder, 7, "⤢", L.SchemeSvg__Zoom_FitToWindow, OnFitToWindow);
        builder.CloseElement();
    }

    private void RenderButton(RenderTreeBuilder builder, int sequence, string text, string title, EventCallback onClick)
    {
        // The region scopes the inner numbers 0–5, so every button can reuse them under its own
        // outer number (2–7).
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        // An explicit type keeps the button from submitting an enclosing form.
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "k-button k-button-flat k-rounded-md k-button-md");
        builder.AddAttribute(3, "title", title);
        // Wraps the parameterless callback into the MouseEventArgs-typed handler that onclick
        // expects; with this as receiver, the menu re-renders after the click.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onClick.InvokeAsync()));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
