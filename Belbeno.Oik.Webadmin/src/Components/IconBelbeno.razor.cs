using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class IconBelbeno : ComponentBase
{
    /// <summary>
    /// Gets or sets the icon to display.
    /// </summary>
    [Parameter, EditorRequired]
    public BelbenoGlyph Glyph { get; set; }

    /// <summary>
    /// Gets or sets additional attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The caller's "class" is appended after the glyph class, so the icon keeps its glyph while
    /// gaining extra styling.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out object? classes) ?? false
        ? classes.ToString() ?? string.Empty
        : string.Empty;
}
