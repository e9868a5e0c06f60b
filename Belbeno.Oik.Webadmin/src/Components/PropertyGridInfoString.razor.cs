/*
 * Renders a read-only line of text in a 296px-wide grid row. AddContent writes Value as text, so
 * any markup in it is shown literally rather than parsed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridInfoString : ComponentBase
{
    [Parameter]
    public string Value { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center w-[296px] h-8 text-text-color text-base");
        builder.AddContent(2, Value);
        builder.CloseElement();
    }
}
