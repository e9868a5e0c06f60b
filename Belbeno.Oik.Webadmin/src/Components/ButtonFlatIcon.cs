/*
 * Renders a fixed 8-unit square button of type button whose content is the given SVG icon filling
 * the whole button, with flat hover, pressed and disabled styling. Caller attributes are spread
 * onto the button element, and clicks are kept from bubbling up to enclosing elements.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonFlatIcon : ComponentBase
    {
        [Parameter, EditorRequired] public IBelbenoSvgIcon? Icon { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", @"min-w-8 max-w-8 min-h-8 max-h-8 rounded
               flex justify-center items-center peer
               hover:bg-button-flat-hover-color
               disabled:hover:bg-transparent
               focus:outline-none
               transition duration-300
               active:bg-button-flat-pressed-color
               disabled:cursor-not-allowed 
               group");
            // These are spread after the built-in type and class. Under Blazor's rule that the
            // later duplicate attribute wins, a caller's class replaces the whole default list
            // rather than adding to it.
            builder.AddMultipleAttributes(3, AdditionalAttributes);
            builder.AddEventStopPropagationAttribute(4, "onclick", true);
            builder.OpenComponent<BelbenoSvgIcon>(5);
            builder.AddComponentParameter(6, "class", "fill-button-color group-disabled:fill-button-flat-disabled-color w-full h-full");
            builder.AddComponentParameter(7, "Icon", Icon);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
