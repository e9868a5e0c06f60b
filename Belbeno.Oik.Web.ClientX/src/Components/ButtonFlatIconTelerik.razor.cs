/*
 * Renders the flat icon button with an IconTelerik child, passing the ISvgIcon straight through as
 * its Glyph parameter.
 */
using Telerik.SvgIcons;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// This is the same flat 8×8 icon button, but it takes a Telerik SVG icon instead of a
/// BelbenoGlyph.
/// </summary>
[Authorize]
public class ButtonFlatIconTelerik : ComponentBase
{
    /// <summary>
    /// EditorRequired only raises a build-time warning when the parameter is omitted, so nothing at
    /// runtime stops Glyph from being null.
    /// </summary>
    [Parameter][EditorRequired] public ISvgIcon Glyph { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        // The caller's attributes are written after type and before class. The caller may replace
        // type, but a caller's class is replaced by the combined list below.
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        __builder.AddAttribute(3, "class", "w-8 h-8 rounded \r\n               text-button-color\r\n               hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color\r\n               focus:outline-none \r\n               transition duration-300 \r\n               disabled:opacity-25 disabled:cursor-not-allowed  " + ExtraClasses);
        __builder.OpenComponent<IconTelerik>(4);
        __builder.AddComponentParameter(5, "Glyph", Glyph);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// This is the caller's class value, appended to the fixed classes. It is empty when
    /// AdditionalAttributes is null or has no class key.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
