/*
 * Renders an 8-unit square bordered button of type button that holds an IconBelbeno for the given
 * glyph, with light and dark theme colors. It differs from ButtonFlatIconBelbeno only by its
 * border classes. Caller attributes are spread before the class attribute, so the built-in class
 * wins and a caller's class survives only through ExtraClasses.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonIconBelbeno : ComponentBase
    {
        [Parameter, EditorRequired] public BelbenoGlyph Glyph { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// For example, class="ml-2" yields "ml-2". No attributes, no class key or a null value
        /// yield an empty string, which leaves only the built-in list.
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"w-8 h-8 rounded
               text-button-color dark:text-button-color-dark 
               border border-border-color dark:border-border-color-dark
               hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color
               dark:hover:bg-button-flat-hover-color-dark dark:active:bg-button-flat-pressed-color-dark
               focus:outline-none
               transition duration-300 
               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);

            builder.OpenComponent<IconBelbeno>(4);
            builder.AddComponentParameter(5, "Glyph", Glyph);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
