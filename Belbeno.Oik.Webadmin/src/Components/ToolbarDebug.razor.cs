/*
 * Renders a toolbar button with a debug icon and a localized label inside a wrapper that carries
 * the caller's classes. Clicks are forwarded to the parent's callback.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class ToolbarDebug : ComponentBase
{
    [Parameter]
    public bool Disabled { get; set; }
    [Parameter]
    public EventCallback<MouseEventArgs> Clicked { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    /// <summary>
    /// Only the "class" entry of the captured attributes is used. It becomes an empty string when
    /// nothing was captured or no class was given.
    /// </summary>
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

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ExtraClasses);

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class",
            "flex h-8 px-3 relative rounded flex items-center peer bg-button-color " +
            "hover:bg-button-flat-hover-color focus:outline-none transition duration-300 " +
            "active:bg-button-flat-pressed-color disabled:bg-button-flat-disabled-color " +
            "disabled:cursor-not-allowed");
        // Passed as a bool, so the renderer emits the disabled attribute only when true. That
        // attribute is what lets the disabled: style classes apply.
        builder.AddAttribute(4, "disabled", Disabled);
        // Wraps the parent's callback so a click is forwarded with its MouseEventArgs. While the
        // button is disabled, the browser fires no click.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex h-full");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "flex justify-center items-center h-full mr-2");
        builder.OpenComponent<BelbenoSvgIcon>(10);
        builder.AddComponentParameter(11, "class", "fill-svg-fill h-4 w-4");
        builder.AddComponentParameter(12, "Icon", BelbenoSvgIcons.Debug);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex justify-center items-center h-full");
        builder.OpenElement(16, "span");
        builder.AddContent(17, Resources.Localization.L.Button__Debug);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }
}
