/*
 * Renders one option of a radio-style group as a text button. The caller decides which option is
 * Checked, and any click handler must arrive through AdditionalAttributes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonRadio : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    [Parameter] public bool Checked { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // Checked picks the filled colours; otherwise the flat hover and pressed colours apply.
        // This list has no disabled: variants, so the checked button is not faded.
        __builder.AddAttribute(3, "class", "h-8 text-sm px-4 \r\n         border border-border-color\r\n         " + (Checked ? "bg-button-color text-inverted-text-color" : "text-button-color hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color") + " \r\n         " + ExtraClasses);
        // Blazor writes disabled when Checked is true and omits it when false, so the selected
        // option ignores further clicks. Because it is written after the splat, it overrides a
        // disabled attribute passed by the caller.
        __builder.AddAttribute(4, "disabled", Checked);
        __builder.AddContent(5, ChildContent);
        __builder.CloseElement();
    }

    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
