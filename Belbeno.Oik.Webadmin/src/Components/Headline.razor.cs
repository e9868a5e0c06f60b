using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class Headline : ComponentBase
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
    /// The "class" attribute is merged into the component's own class list; the explicit class in
    /// the markup overrides the one spread from AdditionalAttributes.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out object? classes) ?? false
        ? classes.ToString() ?? string.Empty
        : string.Empty;
}
