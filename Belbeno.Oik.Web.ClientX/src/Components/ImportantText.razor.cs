/*
 * Renders ChildContent in a div with the font-bold class. The caller's extra attributes are copied
 * onto the div, and any class among them is folded into the div's own class.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ImportantText : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string ExtraClasses
    {
        get
        {
            object obj;
            return AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out obj)
                ? obj.ToString() ?? string.Empty
                : string.Empty;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        // Must follow AddMultipleAttributes: the later class attribute overrides the splatted one,
        // so ExtraClasses re-adds it, e.g. class="text-red" yields "font-bold text-red".
        builder.AddAttribute(2, "class", "font-bold " + ExtraClasses);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
