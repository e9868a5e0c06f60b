/*
 * Builds the CSS classes for a fixed-size tree indicator icon whose active state pulses: Active
 * adds animate-pulse with the normal fill, while inactive uses only the inactive fill.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class TreeIndicatorPulsingIcon
{
  [Parameter]
  [EditorRequired]
  public required IBelbenoSvgIcon Icon { get; set; }

  [Parameter]
  public bool Active { get; set; }

  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var classes) ?? false ? classes.ToString() ?? string.Empty : string.Empty;

  private string Classes => "w-4.5 h-4.5 " + FillClass;

  /// <summary>
  /// Example: with Active true, Classes yields "w-4.5 h-4.5 animate-pulse fill-svg-fill".
  /// </summary>
  private string FillClass => !Active ? "fill-svg-inactive-fill" : "animate-pulse fill-svg-fill";
}
