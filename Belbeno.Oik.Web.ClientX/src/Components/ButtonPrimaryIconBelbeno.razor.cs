/*
 * Renders the filled 8×8 icon button in the solid button colour with inverted text, wrapping an
 * IconBelbeno for the given glyph.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonPrimaryIconBelbeno : ComponentBase
{
    [Parameter][EditorRequired] public BelbenoGlyph Glyph { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // There is no focus:outline-none here, unlike the flat variants, so the browser's focus
        // outline stays. Hover and active swap the fill to the button hover and pressed colours.
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded \r\n               bg-button-color text-inverted-text-color\r\n               hover:bg-button-hover-color active:bg-button-pressed-color \r\n               transition duration-300 \r\n               disabled:opacity-25 disabled:cursor-not-allowed   " + ExtraClasses);
        __builder.OpenComponent<IconBelbeno>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
    
    /// <summary>
    /// The caller's class is appended after the disabled: variants; it is empty when no attributes
    /// or no class key were passed.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
