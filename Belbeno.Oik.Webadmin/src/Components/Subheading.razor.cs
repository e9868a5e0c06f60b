/*
 * Heading wrapper that renders child content and captures unmatched attributes, keeping the
 * caller's class attribute separate so the markup can combine it.
 */
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class Subheading : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] 
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Empty unless a class attribute was captured and its ToString is not null.
    /// </summary>
    private string ExtraClasses =>
        AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out object? value)
            ? value.ToString() ?? string.Empty
            : string.Empty;
}
