/*
 * Turns a list of widget configurations into rendered widget components, in list order. For each
 * entry, the widget type picks one concrete component class, and for some types the width decides
 * between size variants. AddWidget then opens that component and passes it the whole configuration
 * as its Config parameter. Entries whose type has no case are skipped, and an empty list renders
 * nothing.
 */
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Components.Widgets;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class LayoutPanelSection : ComponentBase
{
  /// <summary>
  /// Rendered in list order; LayoutPanel passes one of the panel's left, center or right lists
  /// here.
  /// </summary>
  [Parameter, EditorRequired]
  public List<WidgetConfig> Widgets { get; set; } = new();

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // Every iteration reuses the same sequence numbers for a given branch, which fits Blazor's
    // diffing because sequence numbers mark positions in code, not items. The numbers step by two
    // because AddWidget also uses sequence+1 for the parameter.
    foreach (var cfg in Widgets)
    {
      switch (cfg.Type)
      {
        case WidgetType.PageIcon:
          AddWidget<PageIconWidget1X1>(builder, 0, cfg);
          break;
        case WidgetType.PageTitle:
          // Width picks the size variant: 4 gives the 4X1 title, 8 gives the 8X1, and any other
          // width, such as 6 or 0, falls back to 6X1.
          if (cfg.Width == 4) AddWidget<PageTitleWidget4X1>(builder, 2, cfg);
          else if (cfg.Width == 8) AddWidget<PageTitleWidget8X1>(builder, 4, cfg);
          else AddWidget<PageTitleWidget6X1>(builder, 6, cfg);
          break;
        case WidgetType.Fsk:
          AddWidget<FskWidget1X1>(builder, 8, cfg);
          break;
        case WidgetType.ServerTime:
          // Only a width of exactly 3 selects the 3X1 variant; every other width, including 2 or
          // 0, renders the 2X1 one. The three user widget cases below follow the same rule.
          if (cfg.Width == 3) AddWidget<ServerWidget3X1>(builder, 10, cfg);
          else AddWidget<ServerWidget2X1>(builder, 12, cfg);
          break;
        case WidgetType.UserName:
          if (cfg.Width == 3) AddWidget<UserNameWidget3X1>(builder, 14, cfg);
          else AddWidget<UserNameWidget2X1>(builder, 16, cfg);
          break;
        case WidgetType.UserCategory:
          if (cfg.Width == 3) AddWidget<UserCategoryWidget3X1>(builder, 18, cfg);
          else AddWidget<UserCategoryWidget2X1>(builder, 20, cfg);
          break;
        case WidgetType.UserNameCategory:
          if (cfg.Width == 3) AddWidget<UserNameCategoryWidget3X1>(builder, 22, cfg);
          else AddWidget<UserNameCategoryWidget2X1>(builder, 24, cfg);
          break;
        case WidgetType.HamburgerLink:
          AddWidget<MainMenuWidget1X1>(builder, 26, cfg);
          break;
        case WidgetType.DateTime:
          AddWidget<DateTimeWidget2X1>(builder, 28, cfg);
          break;
        case WidgetType.AlertsBars:
          AddWidget<AlertsBarsWidget1X1>(builder, 30, cfg);
          break;
        case WidgetType.Sound:
          AddWidget<SoundWidget1X1>(builder, 32, cfg);
          break;
        case WidgetType.Document:
          AddWidget<DocumentWidget1X1>(builder, 34, cfg);
          break;
        case WidgetType.TelecontrolKey:
          AddWidget<TelecontrolKeyWidget4X1>(builder, 36, cfg);
          break;
        case WidgetType.TmAnalog:
          // Here the check is for 1: width 1 gives the 1X1 widget and any other width gives the
          // 2X1.
          if (cfg.Width == 1) AddWidget<TmAnalogWidget1X1>(builder, 38, cfg);
          else AddWidget<TmAnalogWidget2X1>(builder, 40, cfg);
          break;
        case WidgetType.Logout:
          AddWidget<LogoutWidget1X1>(builder, 42, cfg);
          break;
        case WidgetType.MainMenu:
          AddWidget<HomeLinkWidget1X1>(builder, 44, cfg);
          break;
        case WidgetType.DocumentCatalog:
          AddWidget<DocumentCatalogLinkWidget1X1>(builder, 46, cfg);
          break;
        case WidgetType.Alerts:
          AddWidget<AlertsLinkWidget1X1>(builder, 48, cfg);
          break;
        case WidgetType.EventsArchive:
          AddWidget<EventsArchiveLinkWidget1X1>(builder, 50, cfg);
          break;
        case WidgetType.TmStatusLookup:
          AddWidget<TmStatusLookupLinkWidget1X1>(builder, 52, cfg);
          break;
        case WidgetType.TmAnalogLookup:
          AddWidget<TmAnalogLookupLinkWidget1X1>(builder, 54, cfg);
          break;
        case WidgetType.TmTree:
          AddWidget<TmTreeLinkWidget1X1>(builder, 56, cfg);
          break;
        case WidgetType.TmTagLists:
          AddWidget<TmTagListsLinkWidget1X1>(builder, 58, cfg);
          break;
        case WidgetType.Placards:
          AddWidget<PlacardsLinkWidget1X1>(builder, 60, cfg);
          break;
        case WidgetType.ChartLink:
          AddWidget<ChartLinkWidget1X1>(builder, 62, cfg);
          break;
        case WidgetType.LastDispatcherScheme:
          AddWidget<LastSchemeLinkWidget1X1>(builder, 64, cfg);
          break;
        case WidgetType.LastCimDispatcherScheme:
          AddWidget<LastCimSchemeLinkWidget1X1>(builder, 66, cfg);
          break;
        case WidgetType.LastSvgScheme:
          AddWidget<LastSvgLinkWidget1X1>(builder, 68, cfg);
          break;
        case WidgetType.LastReport:
          AddWidget<LastReportLinkWidget1X1>(builder, 70, cfg);
          break;
        case WidgetType.LastPdfReport:
          AddWidget<LastPdfLinkWidget1X1>(builder, 72, cfg);
          break;
        case WidgetType.LastExcelDashboard:
          AddWidget<LastExcelDashboardLinkWidget1X1>(builder, 74, cfg);
          break;
        case WidgetType.CustomIcon:
          // Width 2 selects the 2X1 icon; every other width renders the 1X1 one.
          if (cfg.Width == 2) AddWidget<CustomIconWidget2X1>(builder, 76, cfg);
          else AddWidget<CustomIconWidget1X1>(builder, 78, cfg);
          break;
      }
    }
  }

  /// <summary>
  /// The parameter is set by the literal name "Config", so every TWidget must declare a parameter
  /// of that name that accepts a WidgetConfig. The name is not checked at compile time, so a
  /// mismatch only shows up as a Blazor error at render time.
  /// </summary>
  private static void AddWidget<TWidget>(RenderTreeBuilder builder, int sequence, WidgetConfig cfg)
    where TWidget : IComponent
  {
    builder.OpenComponent<TWidget>(sequence);
    builder.AddComponentParameter(sequence + 1, "Config", cfg);
    builder.CloseComponent();
  }
}
