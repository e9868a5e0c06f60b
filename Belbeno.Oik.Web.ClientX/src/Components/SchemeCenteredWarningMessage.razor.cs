/*
 * Overlays a centred warning message on its positioned container while Visible is true, and
 * renders nothing otherwise.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class SchemeCenteredWarningMessage : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter]
    public bool Visible { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
        {
            return;
        }
        builder.OpenElement(0, "div");
        // The pointer-events-none class lets clicks and scrolling pass through this full-size
        // layer to the content underneath.
        builder.AddAttribute(1, "class", "absolute inset-0 flex items-center justify-center pointer-events-none");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "text-center text-xl text-alert-brush");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
