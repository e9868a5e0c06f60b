/*
 * Exposes an icon's SVG content as raw markup and any captured "class" attribute as extra CSS
 * classes.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class BelbenoSvgIcon : ComponentBase
{
    [Parameter, EditorRequired]
    public IBelbenoSvgIcon Icon { get; set; } = default!;

    /// <summary>
    /// Gets or sets additional attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Yields the captured "class" value as text, or empty when nothing was captured or no "class"
    /// key exists.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out object? classes) ?? false
        ? classes.ToString() ?? string.Empty
        : string.Empty;
    /// <summary>
    /// Casting to MarkupString makes Blazor render Content as HTML instead of escaped text.
    /// </summary>
    private MarkupString SvgMarkup => (MarkupString)Icon.Content;
}
