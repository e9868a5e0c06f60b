using Microsoft.AspNetCore.Components;
using Telerik.Blazor;

namespace Belbeno.Oik.Webadmin.Components;

public partial class HintText : ComponentBase
{
    /// <summary>
    /// Gets or sets the text that should be displayed
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Keeps the text-xs size while letting callers add classes such as colour or spacing.
    /// </summary>
    private string Classes => $"text-xs {ExtraClasses}";

    /// <summary>
    /// Pulls out the caller's "class" so it is appended to Classes rather than competing with it.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out object? classes) ?? false
    ? classes.ToString() ?? string.Empty
    : string.Empty;
}
