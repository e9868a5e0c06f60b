/*
 * Renders an 8×8 toolbar icon button with an IconBelbeno glyph inside. It uses the toolbar text
 * colour, and the header background colours for hover and press.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonToolbarIconBelbeno : ComponentBase
{
    [Parameter][EditorRequired] public BelbenoGlyph Glyph { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // There is no border and no resting background, so the button shows a background only
        // while it is hovered or pressed.
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded text-button-toolbar-color\r\n               hover:bg-header-bg active:bg-header-hover-bg\r\n               focus:outline-none \r\n               transition duration-300 \r\n               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);
        __builder.OpenComponent<IconBelbeno>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// Returns the caller's class, or an empty string for a null dictionary or a missing key, so
    /// the result can be concatenated without checks.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
