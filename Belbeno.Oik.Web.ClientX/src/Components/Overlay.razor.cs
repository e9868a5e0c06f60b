/*
 * Full-screen dimmed layer that centres its child content and forwards clicks and key presses on
 * it to the parent's callbacks.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class Overlay : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter]
    public EventCallback OnClick { get; set; }
    [Parameter]
    public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 flex items-center justify-center bg-black/50 z-50");
        // Setting tabindex to 0 makes the div focusable, which it needs in order to receive
        // keydown events.
        builder.AddAttribute(2, "tabindex", "0");
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Clicks on the child content bubble up to this handler too, not only clicks on the dimmed
        // backdrop.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}
