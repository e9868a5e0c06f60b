/*
 * Renders an 8-unit square flat button of type button that holds an IconBelbeno for the given
 * glyph, with light and dark theme colors. Caller attributes go on the button first and the
 * built-in class follows, with any caller class folded into it through ExtraClasses.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    /// <summary>
    /// Flat icon button for a BelbenoGlyph. A caller's "class" is appended to the built-in classes
    /// rather than replacing them.
    /// </summary>
    public class ButtonFlatIconBelbeno : ComponentBase
    {
        [Parameter, EditorRequired] public BelbenoGlyph Glyph { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// Yields the caller's class value as text. It is empty when no attributes were captured,
        /// there is no class key or the value is null. For example, class="ml-2" gives "ml-2",
        /// which is appended after the trailing spaces of the built-in list so the two don't run
        /// together.
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            // This comes after the spread attributes, so it wins over the caller's raw class,
            // which then appears only through ExtraClasses.
            builder.AddAttribute(3, "class", @"w-8 h-8 rounded 
               text-button-color dark:text-button-color-dark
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
