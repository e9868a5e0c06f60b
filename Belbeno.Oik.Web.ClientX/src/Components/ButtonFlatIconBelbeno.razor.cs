/*
 * Renders a borderless 8×8 icon button around an IconBelbeno glyph, and spreads the caller's extra
 * attributes onto the button element.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonFlatIconBelbeno : ComponentBase
{
    [Parameter][EditorRequired] public BelbenoGlyph Glyph { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        // Blazor keeps the last value written for a repeated attribute name. A caller's type
        // therefore replaces the "button" set above, while the class written next replaces any
        // class passed in.
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded \r\n               text-button-color\r\n               hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color\r\n               focus:outline-none \r\n               transition duration-300 \r\n               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);
        __builder.OpenComponent<IconBelbeno>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
    
    /// <summary>
    /// Returns the caller's class so it survives that override, or an empty string when there are
    /// no attributes or no class entry. For example, class="ml-2" makes the list end with
    /// "disabled:cursor-not-allowed  ml-2".
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
