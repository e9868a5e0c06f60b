/*
 * Renders a bordered text button whose colours show an on/off state. It only displays IsSelected
 * and never changes it, so the parent flips the value in its own click handler.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonToggle : ComponentBase
{
    [Parameter][EditorRequired] public bool IsSelected { get; set; }
    
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // IsSelected true gives the filled button colour with inverted text, and false gives the
        // flat text colour with hover and pressed backgrounds. The caller's class is appended
        // last.
        __builder.AddAttribute(3, "class", "h-8 text-sm px-4 \r\n               border border-border-color\r\n               " + (IsSelected ? "bg-button-color text-inverted-text-color" : "text-button-color hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color") + "\r\n               focus:outline-none \r\n               transition duration-300\r\n               disabled:opacity-25 disabled:cursor-not-allowed " + ExtraClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }

    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
