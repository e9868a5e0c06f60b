/*
 * Renders an 8-unit square filled primary button of type button that holds an IconBelbeno for the
 * given glyph, with light and dark theme colors and an inverted text color. Caller attributes come
 * first and the built-in class after, so the built-in class wins and a caller class is kept only
 * as the suffix that ExtraClasses supplies.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonPrimaryIconBelbeno : ComponentBase
    {
        [Parameter, EditorRequired] public BelbenoGlyph Glyph { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// class="ml-1" yields "ml-1"; null attributes, no class key or a null value yield an empty
        /// string.
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"w-8 h-8 rounded 
               bg-button-color dark:bg-button-color-dark text-inverted-text-color dark:text-inverted-text-color-dark
               hover:bg-button-hover-color active:bg-button-pressed-color 
               dark:hover:bg-button-hover-color-dark dark:active:bg-button-pressed-color-dark 
               transition duration-300 
               disabled:opacity-25 disabled:cursor-not-allowed   " + ExtraClasses);

            builder.OpenComponent<IconBelbeno>(4);
            builder.AddComponentParameter(5, "Glyph", Glyph);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
