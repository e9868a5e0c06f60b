/*
 * Renders a page header bar from a PanelConfig. The header element gets CSS classes that depend on
 * whether the panel hides on mobile. Inside it are left, center and right LayoutPanelSection
 * children, with flex-1 spacer divs between them that push the center and right groups apart.
 */
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class LayoutPanel : ComponentBase
{
  private const string HeaderClass = "h-12 shrink-0 items-center md:px-1\r\n" +
                                     "               bg-header-bg text-white\r\n" +
                                     "               border-b border-toolbar-bg\r\n" +
                                     "               ";

  private const string Spacer = "\r\n  <div class=\"flex-1\"></div>\r\n  ";

  [Parameter, EditorRequired]
  public PanelConfig Panel { get; set; } = null!;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "header");
    builder.AddAttribute(1, "class", HeaderClass + (Panel.IsHiddenOnMobile ? "hidden md:flex" : "flex"));
    // Each AddSection call uses two sequence numbers (sequence and sequence+1), so the sections
    // take 2–3, 5–6 and 8–9, and 4 and 7 are left for the two spacers.
    AddSection(builder, 2, Panel.LeftWidgets);
    builder.AddMarkupContent(4, Spacer);
    AddSection(builder, 5, Panel.CenterWidgets);
    builder.AddMarkupContent(7, Spacer);
    AddSection(builder, 8, Panel.RightWidgets);
    builder.CloseElement();
  }

  private static void AddSection(RenderTreeBuilder builder, int sequence, List<WidgetConfig> widgets)
  {
    builder.OpenComponent<LayoutPanelSection>(sequence);
    builder.AddComponentParameter(sequence + 1, nameof(LayoutPanelSection.Widgets), widgets);
    builder.CloseComponent();
  }
}
