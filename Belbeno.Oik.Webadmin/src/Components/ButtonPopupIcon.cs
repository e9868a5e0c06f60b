/*
 * Renders a popup button of type button whose content is a flex row holding the caller's SVG icon
 * followed by the Label text. Caller attributes are spread first and the built-in class second, so
 * the built-in class overrides a caller's raw class, which is kept only by being appended through
 * ExtraClasses.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonPopupIcon : ComponentBase
    {
        [Parameter] public string Label { get; set; } = string.Empty;

        /// <summary>
        /// EditorRequired only makes the editor warn when this is left out. Whatever value is set,
        /// including null, is handed unchanged to BelbenoSvgIcon.
        /// </summary>
        [Parameter, EditorRequired] public IBelbenoSvgIcon? Icon { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// For example, class="w-full" yields "w-full"; a missing attribute set, a missing class
        /// key or a null value yields an empty string.
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"w-max h-7 pl-3 pr-4 rounded text-text-color
               bg-popup-button-bg
               hover:bg-button-flat-hover-color
               focus:outline-none
               transition duration-300
               active:bg-button-flat-pressed-color
               disabled:bg-button-flat-disabled-color
               disabled:cursor-not-allowed " + ExtraClasses);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex items-center w-full");

            builder.OpenComponent<BelbenoSvgIcon>(6);
            builder.AddComponentParameter(7, "class", "fill-svg-fill mr-3");
            builder.AddComponentParameter(8, "Icon", Icon);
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
