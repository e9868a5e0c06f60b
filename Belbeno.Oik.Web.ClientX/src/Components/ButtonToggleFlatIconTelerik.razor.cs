/*
 * Renders an 8×8 icon-only toggle that shows a Telerik SVG icon through IconTelerik and fills its
 * background while IsSelected is true.
 */
using Telerik.SvgIcons;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonToggleFlatIconTelerik : ComponentBase
{
    [Parameter][EditorRequired] public ISvgIcon Glyph { get; set; }
    /// <summary>
    /// IsSelected is read only during rendering. The component keeps no state of its own, so the
    /// selection shown follows whatever the parent passes on each render.
    /// </summary>
    [Parameter][EditorRequired] public bool IsSelected { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // There is no border, unlike the text toggles. The unselected branch uses the same flat
        // hover and pressed colours as ButtonFlatIconTelerik, and the caller's class is appended
        // after the disabled: variants.
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded\r\n               " + (IsSelected ? "bg-button-color text-inverted-text-color" : "text-button-color hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color") + "\r\n               focus:outline-none \r\n               transition duration-300\r\n               disabled:opacity-25 disabled:cursor-not-allowed " + ExtraClasses);
        __builder.OpenComponent<IconTelerik>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
