/*
 * Wraps TelerikSvgIcon, passing Glyph as its Icon parameter and forwarding every captured
 * unmatched attribute, class included, to that component unchanged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class IconTelerik : ComponentBase
{
    /// <summary>
    /// Initialized with null! only to satisfy nullable checks; EditorRequired flags a missing Glyph
    /// at design time, but an unset parameter reaches TelerikSvgIcon as null at runtime.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ISvgIcon Glyph { get; set; } = null!;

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
        builder.OpenComponent<TelerikSvgIcon>(0);
        builder.AddComponentParameter(1, "Icon", Glyph);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.CloseComponent();
    }
}
