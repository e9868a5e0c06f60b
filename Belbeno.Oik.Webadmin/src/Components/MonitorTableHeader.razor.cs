/*
 * Renders a header row: an outer div carrying the caller's class, wrapping a styled flex div with
 * an optional bottom border and the child content.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public class MonitorTableHeader : ComponentBase
{
  protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "class", ExtraClasses);
    __builder.OpenElement(2, "div");
    __builder.AddAttribute(3, "class", "flex min-h-8\n              bg-[#333030]\n              " + BorderClasses + "\n              text-text-color text-sm");
    __builder.AddContent(4, ChildContent);
    __builder.CloseElement();
    __builder.CloseElement();
  }
  [Parameter] public RenderFragment ChildContent { get; set; } = default!;

  [Parameter] public bool WithoutBorder { get; set; } = false;
  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  /// <summary>
  /// An empty string leaves only blank space in the inner div's class list.
  /// </summary>
  private string BorderClasses => WithoutBorder ? "" : "border-b-2 border-toggle-active-bg";

  /// <summary>
  /// Only the captured "class" entry is used; other unmatched attributes are not rendered.
  /// </summary>
  private string ExtraClasses
  {
    get
    {
      if (AdditionalAttributes?.TryGetValue("class", out var val) ?? false)
        return val.ToString() ?? string.Empty;

      return string.Empty;
    }
  }
}
