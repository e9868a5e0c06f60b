/*
 * Renders a popup cancel button of type button whose content is a flex row holding the Cancel SVG
 * icon followed by the Label text. It matches ButtonPopupIcon except for a hard-coded background
 * color and a fixed icon in place of the Icon parameter. Caller attributes are spread before the
 * class attribute, so the built-in class wins and any caller class reaches the button only by
 * being appended through ExtraClasses.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonPopupCancel : ComponentBase
    {
        [Parameter] public string Label { get; set; } = string.Empty;

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// Null attributes, a missing class key or a null value give an empty string;
        /// class="ml-auto" gives "ml-auto".
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"w-max h-7 pl-3 pr-4 rounded text-text-color
               bg-[#9ea8b3]
               hover:bg-button-flat-hover-color
               focus:outline-none
               transition duration-300
               active:bg-button-flat-pressed-color
               disabled:bg-button-flat-disabled-color
               disabled:cursor-not-allowed " + ExtraClasses);
            builder.OpenElement(4, "div");
            // The inner flex row centers the icon and the label vertically across the full width
            // of the button.
            builder.AddAttribute(5, "class", "flex items-center w-full");

            builder.OpenComponent<BelbenoSvgIcon>(6);
            builder.AddComponentParameter(7, "class", "fill-svg-fill mr-3");
            builder.AddComponentParameter(8, "Icon", BelbenoSvgIcons.Cancel);
            builder.CloseComponent();

            builder.AddMarkupContent(9, @"
        ");
            builder.OpenElement(10, "span");
            builder.AddContent(11, Label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
