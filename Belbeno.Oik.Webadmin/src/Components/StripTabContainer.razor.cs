/*
 * Tab strip wrapper that renders child content and captures extra attributes, exposing any
 * caller-supplied class separately for the markup.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class StripTabContainer : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Yields empty when nothing was captured, there is no class key or ToString returns null.
    /// </summary>
    private string ExtraClasses =>
        AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out object? value)
            ? value.ToString() ?? string.Empty
            : string.Empty;
}
