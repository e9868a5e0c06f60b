/*
 * Builds the CSS classes for a fixed-size tree indicator icon, choosing the fill class from
 * Active, and exposes any caller-supplied class attribute separately as ExtraClasses.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class TreeIndicatorIcon
{
  [Parameter]
  [EditorRequired]
  public required IBelbenoSvgIcon Icon { get; set; }

  [Parameter]
  public bool Active { get; set; }

  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  /// <summary>
  /// Empty when there are no extra attributes or no class key.
  /// </summary>
  private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var classes) ?? false ? classes.ToString() ?? string.Empty : string.Empty;

  private string Classes => "w-4.5 h-4.5 " + FillClass;

  private string FillClass => !Active ? "fill-svg-inactive-fill" : "fill-svg-fill";
}
