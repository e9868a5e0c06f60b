/*
 * Renders a text button of type button that shows Label in a span; it is sized to its content,
 * with a minimum height and horizontal padding. Caller attributes are spread first and the
 * built-in class after, so the built-in class takes precedence and any caller class is appended to
 * it through ExtraClasses.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonPopup : ComponentBase
    {
        [Parameter] public string Label { get; set; } = string.Empty;

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// Returns the caller's class text, or an empty string when no attributes were captured,
        /// there is no class key or the value is null.
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"w-max min-h-7 px-4 rounded flex items-center
                   bg-popup-button-bg
                   hover:bg-button-flat-hover-color
                   focus:outline-none
                   transition duration-300
                   active:bg-button-flat-pressed-color
                   disabled:bg-button-flat-disabled-color
                   disabled:cursor-not-allowed " + ExtraClasses);
            builder.OpenElement(4, "span");
            builder.AddContent(5, Label);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
