/*
 * Renders the toolbar icon button around IconTelerik, forwarding the ISvgIcon unchanged as the
 * child's Glyph parameter.
 */
using Telerik.SvgIcons;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// This is the Telerik-icon toolbar button. It matches the Belbeno toolbar button except for the
/// extra mb-1 bottom margin.
/// </summary>
[Authorize]
public class ButtonToolbarIconTelerik : ComponentBase
{
    [Parameter][EditorRequired] public ISvgIcon Glyph { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        // The caller can override type because the splat comes after it. A class passed in is
        // overridden by the class written next and is kept only through ExtraClasses.
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // The integers 0–5 are Blazor's sequence numbers for diffing. They must stay fixed per
        // call site and keep increasing, so editing the markup means renumbering in order rather
        // than reusing a number.
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded text-button-toolbar-color \r\n               mb-1\r\n               hover:bg-header-bg active:bg-header-hover-bg\r\n               focus:outline-none \r\n               transition duration-300 \r\n               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);
        __builder.OpenComponent<IconTelerik>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// This is a null-safe lookup of the caller's class, and a non-string value is converted with
    /// ToString.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
