/*
 * Renders a primary button of type button that wraps the caller's ChildContent, with theme
 * background, hover, pressed and disabled styling. Caller attributes are spread before the class
 * attribute, so the built-in class wins over a raw caller class, and ExtraClasses appends that
 * caller class to the built-in list instead.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonPrimary : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }


        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// Empty when no attributes were captured, there is no class key or the value is null;
        /// otherwise it is the value's text.
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"h-8 text-sm px-4 rounded 
               bg-button-color text-text-color
               hover:bg-button-hover-color 
               active:bg-button-pressed-color
               disabled:bg-button-disabled-color
               focus:outline-none 
               transition duration-300 
               disabled:opacity-25 disabled:cursor-not-allowed " + ExtraClasses);
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
    }
}
