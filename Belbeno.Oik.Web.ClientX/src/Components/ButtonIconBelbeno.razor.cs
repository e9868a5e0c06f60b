/*
 * Renders the outlined variant of the 8×8 Belbeno icon button, with the same flat colours as the
 * borderless one plus a border in border-border-color.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonIconBelbeno : ComponentBase
{
    [Parameter][EditorRequired] public BelbenoGlyph Glyph { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        // Caller attributes land between type and class, so type can be overridden from outside,
        // while a caller's class survives only through ExtraClasses.
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // The \r\n runs are plain whitespace in a class list and only separate the Tailwind
        // classes. The disabled: variants take effect only when a disabled attribute arrives
        // through AdditionalAttributes.
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded\r\n               text-button-color\r\n               border border-border-color\r\n               hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color\r\n               focus:outline-none\r\n               transition duration-300 \r\n               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);
        __builder.OpenComponent<IconBelbeno>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
    
    /// <summary>
    /// A null dictionary makes the ?. chain null, and null == true is false, so nothing is
    /// appended.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
