/*
 * Renders an empty span and copies the other captured attributes onto it. Its class joins the
 * if-icon base, the text from EnumExtensions.GetDescription, and any class the caller passes.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// Icon span whose glyph class comes from the description of the BelbenoGlyph value.
/// </summary>
[Authorize]
public class IconBelbeno : ComponentBase
{
    /// <summary>
    /// EditorRequired only makes the editor warn when the parameter is left out; at runtime an
    /// unset Glyph keeps the enum's default value.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public BelbenoGlyph Glyph { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string ExtraClasses
    {
        get
        {
            object obj;
            return AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out obj)
                ? obj.ToString() ?? string.Empty
                : string.Empty;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        // Written after AddMultipleAttributes so this class replaces the captured one, which comes
        // back through ExtraClasses; with no caller class, the value ends in a trailing space.
        builder.AddAttribute(2, "class", "if-icon " + EnumExtensions.GetDescription(Glyph) + " " + ExtraClasses);
        builder.CloseElement();
    }
}
