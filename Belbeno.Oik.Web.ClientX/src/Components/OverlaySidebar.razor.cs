/*
 * Shows a scrolling panel pinned to the top-left of its positioned parent, with a close button
 * above the supplied content. Close only invokes OnClosEventCallback, so the parent has to set
 * Visible to false for the panel to disappear.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class OverlaySidebar : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter, EditorRequired]
    public bool Visible { get; set; }
    [Parameter]
    public EventCallback OnClosEventCallback { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden nothing is rendered, so the child content leaves the render tree and any
        // component state inside it is lost.
        if (!Visible)
        {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "absolute top-0 left-0 z-10 bg-popup-bg shadow-xl overflow-x-auto overflow-y-scroll h-full p-4");
        builder.OpenComponent<ButtonClose>(2);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n  ");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    private async Task Close()
    {
        await OnClosEventCallback.InvokeAsync();
    }
}
