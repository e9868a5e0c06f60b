/*
 * Renders a bordered text toggle that is always filled with the button colour. It marks the
 * unselected state by dimming the whole button rather than by changing colours.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonToggleOpaque : ComponentBase
{
    [Parameter][EditorRequired] public bool IsSelected { get; set; }
    
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        // Caller attributes go before class, so a caller's class is dropped from the attribute
        // itself and reappears only through ExtraClasses.
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // IsSelected false inserts opacity-40. True inserts an empty string, which leaves only
        // extra whitespace, so a selected button renders at full opacity.
        __builder.AddAttribute(3, "class", "h-8 text-sm px-4 \r\n               border border-border-color\r\n               bg-button-color text-inverted-text-color\r\n               hover:bg-button-hover-color active:bg-button-pressed-color\r\n               " + (IsSelected ? "" : "opacity-40") + "\r\n               focus:outline-none \r\n               transition duration-300\r\n               disabled:opacity-25 disabled:cursor-not-allowed " + ExtraClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }

    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
