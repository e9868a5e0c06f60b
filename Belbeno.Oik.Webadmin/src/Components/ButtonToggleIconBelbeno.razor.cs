/*
 * Renders a fixed-height button showing a glyph icon. It is styled as filled when IsSelected and
 * as a flat button with hover and pressed colors otherwise. Unmatched attributes are splatted onto
 * the button, and any class the caller supplies is appended to the built-in classes.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class ButtonToggleIconBelbeno : ComponentBase {

#pragma warning restore BL0007
    
    [Parameter, EditorRequired]
    public bool IsSelected { get; set; }
    
    [Parameter, EditorRequired]
    public BelbenoGlyph Glyph { get; set; }
    
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Reads the caller's class from the captured attributes, or an empty string when there are no
    /// attributes, no class key, or a null value.
    /// </summary>
    private string ExtraClasses {
        get {
            object? @class = null;
            var _ = AdditionalAttributes?.TryGetValue("class", out @class) ?? false;
            return _ ? @class?.ToString() ?? string.Empty : string.Empty;
        }
    }

    private string StateClasses => IsSelected
        ? "bg-button-color text-inverted-text-color dark:bg-button-color-dark dark:text-inverted-text-color-dark"
        : "text-button-color dark:text-button-color-dark hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color dark:hover:bg-button-flat-hover-color-dark dark:active:bg-button-flat-pressed-color-dark";

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // These are splatted after type, so a caller-supplied type replaces button. The class
        // attribute added next wins over a splatted one, which is why ExtraClasses folds the
        // caller's class into it.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddAttribute(3, "class",
            "h-8 text-sm px-4 \n" +
            "               border border-border-color dark:border-border-color-dark\n" +
            "               " + StateClasses + "\n" +
            "               focus:outline-none \n" +
            "               transition duration-300\n" +
            "               disabled:opacity-25 disabled:cursor-not-allowed " + ExtraClasses);
        builder.OpenComponent<IconBelbeno>(4);
        builder.AddComponentParameter(5, "Glyph", Glyph);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
