using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class ImportantText : ComponentBase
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
    /// The caller's "class" is appended after font-bold so both apply instead of the spread
    /// attribute replacing the bold class.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out object? classes) ?? false
    ? classes.ToString() ?? string.Empty
    : string.Empty;
}
