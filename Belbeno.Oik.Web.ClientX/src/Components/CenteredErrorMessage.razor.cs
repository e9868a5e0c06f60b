/*
 * Shows ChildContent as large, alert-colored text centred over the whole viewport.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class CenteredErrorMessage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Fixed positioning with inset-0 covers the viewport, and pointer-events-none lets clicks
        // pass through to the page below, so the message never blocks interaction.
        __builder.AddAttribute(1, "class", "fixed inset-0 flex items-center justify-center pointer-events-none");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "text-xl text-alert-brush");
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
