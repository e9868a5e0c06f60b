/*
 * Renders a styled checkbox whose checked attribute, checked class and disabled state all come
 * from parameters rather than from the input's own state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridCheckbox : ComponentBase
{
    [Parameter]
    public bool Enabled { get; set; } = true;

    [Parameter]
    public bool Visible { get; set; } = true;
    
    [Parameter]
    public bool Value { get; set; }

    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddAttribute(2, "checked", Value);
        // The click reports the negated Value through ValueChanged but leaves Value unchanged. The
        // box shows the new state only after the parent passes the new value back in.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ValueChanged.InvokeAsync(!Value)));
        builder.AddAttribute(4, "disabled", !Enabled);
        // The checked look comes from the "belbeno-checked" class, because "appearance-none"
        // hides the native check mark.
        builder.AddAttribute(5, "class", "w-6 h-6 rounded appearance-none\n              grid place-content-center\n              belbeno-checkbox\n              bg-property-grid-button-bg\n              hover:bg-property-grid-button-hover-bg\n              " + (Value ? "belbeno-checked" : ""));
        builder.CloseElement();
    }
}
