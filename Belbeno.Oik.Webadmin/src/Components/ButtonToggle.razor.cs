/*
 * Renders a square toggle button that contains only an SVG icon. Click, disabled state and any
 * unmatched attributes are passed through to ButtonSquareToggle, and IsActive picks the icon's
 * fill class.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class ButtonToggle : ComponentBase {

#pragma warning restore BL0007
    
    [Parameter, EditorRequired]
    public bool IsActive { get; set; }

    [Parameter, EditorRequired]
    public IBelbenoSvgIcon Icon { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> AdditionalAttributes { get; set; }
    
    [Parameter]
    public EventCallback<MouseEventArgs> Clicked { get; set; }
    
    [Parameter]
    public bool Disabled { get; set; }
    
    /// <summary>
    /// Both states fill the whole button; only the fill color differs: fill-button-color when
    /// active, fill-button-toggle-fill when not.
    /// </summary>
    private string Classes => $"w-full h-full {(IsActive ? "fill-button-color" : "fill-button-toggle-fill")}";

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<ButtonSquareToggle>(0);
        builder.AddComponentParameter(1, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
        builder.AddComponentParameter(2, "Disabled", Disabled);
        builder.AddComponentParameter(3, "AdditionalAttributes", AdditionalAttributes);
        // The icon goes in as the inner component's ChildContent, so ButtonSquareToggle renders it
        // inside itself with the fill class computed at render time.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => {
            content.OpenComponent<BelbenoSvgIcon>(5);
            content.AddComponentParameter(6, "class", Classes);
            content.AddComponentParameter(7, "Icon", Icon);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
