/*
 * Renders an 8-unit square flat button of type button that holds a TelerikFontIcon for the given
 * FontIcon, with light and dark theme colors. Caller attributes are spread first and the class
 * attribute second, and that class merges in any caller class through ExtraClasses. Because the
 * later attribute wins, the caller's class is kept as an addition rather than a replacement.
 */
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using Telerik.FontIcons;

namespace Belbeno.Oik.Webadmin.Components
{
    /// <summary>
    /// Same layout as ButtonFlatIconBelbeno, but it renders a Telerik font icon sized with
    /// text-2xl.
    /// </summary>
    public class ButtonFlatIconTelerik : ComponentBase
    {
        [Parameter, EditorRequired] public FontIcon Icon { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }


        /// <summary>
        /// Empty when no attributes were captured, none is named class, or its value is null;
        /// otherwise it is the value's text, for example "mr-1".
        /// </summary>
        private string ExtraClasses => (AdditionalAttributes?.TryGetValue("class", out var value) ?? false) ? value?.ToString() ?? string.Empty : string.Empty;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddMultipleAttributes(2, AdditionalAttributes);
            builder.AddAttribute(3, "class", @"w-8 h-8 rounded 
               text-button-color dark:text-button-color-dark
               hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color
               dark:hover:bg-button-flat-hover-color-dark dark:active:bg-button-flat-pressed-color-dark
               focus:outline-none 
               transition duration-300 
               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);

            builder.OpenComponent<TelerikFontIcon>(4);
            builder.AddComponentParameter(5, "Icon", (FontIcon?)Icon);
            builder.AddComponentParameter(6, "Class", "text-2xl");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
