/*
 * Renders a square toolbar button whose expand icon turns 90 degrees while IsExpanded is set.
 * Clicks are forwarded to the parent.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class ToolbarExpand : ComponentBase
{
    [Parameter]
    public bool IsExpanded { get; set; }
    [Parameter]
    public EventCallback Clicked { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    private string ExtraClasses
    {
        get
        {
            if (!(AdditionalAttributes?.TryGetValue("class", out var extraClasses) ?? false))
            {
                return string.Empty;
            }

            return extraClasses.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// Rotates the icon by 90 degrees when expanded and back to zero otherwise; the transition
    /// classes animate the change.
    /// </summary>
    private string IconStyle =>
        "fill-svg-fill transition-transform duration-30 w-full h-full " + (IsExpanded ? "rotate-90" : "rotate-0");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ExtraClasses);

        builder.OpenComponent<ButtonSquare>(2);
        // The parameterless Clicked is wrapped as a MouseEventArgs callback, and the event args
        // are dropped when it is raised.
        builder.AddComponentParameter(3, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<BelbenoSvgIcon>(5);
            content.AddComponentParameter(6, "class", IconStyle);
            content.AddComponentParameter(7, "Icon", BelbenoSvgIcons.Expand);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
