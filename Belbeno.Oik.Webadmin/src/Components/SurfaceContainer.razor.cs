/*
 * Container that renders child content and captures unmatched attributes, pulling out any
 * caller-supplied class for the markup to merge with its own.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class SurfaceContainer : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Falls back to empty when there are no captured attributes, no class key, or a null ToString
    /// result.
    /// </summary>
    private string ExtraClasses =>
        AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out object? value)
            ? value.ToString() ?? string.Empty
            : string.Empty;
}
