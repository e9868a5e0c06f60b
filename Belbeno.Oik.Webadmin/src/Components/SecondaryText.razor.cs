/*
 * Renders child content and passes on unmatched attributes, with the caller's class attribute
 * pulled out so the markup can add it to its own classes.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class SecondaryText : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Empty when no attributes were captured, no class key exists or ToString yields null.
    /// </summary>
    private string ExtraClasses =>
        AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out object? value)
            ? value.ToString() ?? string.Empty
            : string.Empty;
}
