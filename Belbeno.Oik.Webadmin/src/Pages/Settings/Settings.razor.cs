/*
 * Settings page at /settings that publishes its title on init and, for users in the ReadConfig
 * role, shows a tab strip built from the master service tree. The first tab always hosts
 * MasterServiceTree. Further tabs come from the direct children of the connection's MS_Root,
 * chosen by their normalized program name. A "pcsrv" node gives a TmsConfig tab and, when it has a
 * "tmcalc_pc" child, one CalcConfig tab. An "rbsrv" node gives a ComplexSettings tab. AddTab wraps
 * content in a titled tab, and PipeNameComponent builds content that passes a pipe name to a
 * component.
 */
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Belbeno.Oik.Tm.Interfaces;
using CfsDefs = Belbeno.Oik.Tm.Interfaces.CfsDefs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Pages.Settings;

[Route("/settings")]
public class Settings : OikPage
{
  [Inject] public IEventBus EventBus { get; set; }

  protected override void OnInitialized()
  {
    EventBus.Publish(new SetTitleEvent(L.NavPanel__Settings));
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenComponent<SurfaceContainer>(0);
    builder.AddAttribute(1, "ChildContent", (RenderFragment)(surfaceBuilder =>
    {
      surfaceBuilder.OpenComponent<TelerikTabStrip>(2);
      surfaceBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(tabStripBuilder =>
      {
        tabStripBuilder.OpenComponent<AuthorizeView>(4);
        tabStripBuilder.AddComponentParameter(5, "Roles", "ReadConfig");
        // The authentication state is not used; the role check on AuthorizeView decides alone
        // whether any tab is shown.
        tabStripBuilder.AddAttribute(6, "ChildContent", (RenderFragment<AuthenticationState>)(_ => BuildTabs));
        tabStripBuilder.CloseComponent();
      }));
      surfaceBuilder.CloseComponent();
    }));
    builder.CloseComponent();
  }

  private void BuildTabs(RenderTreeBuilder builder)
  {
    AddTab(builder, 7, L.Settings__MasterService, contentBuilder =>
    {
      contentBuilder.OpenComponent<MasterServiceTree>(12);
      contentBuilder.CloseComponent();
    });

    // With no connection or no root, only the master service tab is shown.
    if (OikConn?.MS_Root == null)
    {
      return;
    }

    foreach (var node in OikConn.MS_Root.Children)
    {
      // A node must carry ChildNodeProperties to get a tab, since its pipe name feeds both the
      // title and the component.
      if (node.Properties is not ChildNodeProperties childNodeProperties)
      {
        continue;
      }

      // The title is the localized name for the program, a space, then the pipe name.
      var tmsConfigTabTitle = LocalizationUtil.GetMsTreeNodeName(node.ProgName) + " " + childNodeProperties.PipeName;
      // Program names other than these two add no tab.
      switch (node.NormalizedProgName())
      {
        case "pcsrv":
          AddTab(builder, 13, tmsConfigTabTitle, PipeNameComponent<TmsConfig.TmsConfig>(18, childNodeProperties.PipeName));

          if (node.Children != null)
          {
            // The loop breaks after the first matching child, so at most one calc tab is added per
            // pcsrv node. The tab uses the parent node's pipe name.
            foreach (var subItem in node.Children.Where(subItem => subItem.NormalizedProgName().Equals("tmcalc_pc")))
            {
              if (node.Properties is ChildNodeProperties)
              {
                var calcConfigTabTitle = LocalizationUtil.GetMsTreeNodeName(subItem.ProgName) + " " + childNodeProperties.PipeName;
                AddTab(builder, 20, calcConfigTabTitle, PipeNameComponent<CalcConfig.CalcConfig>(25, childNodeProperties.PipeName));

                break;
              }
            }
          }

          break;

        case "rbsrv":
          if (node.Properties is RbsNodeProperties props)
          {
            // The tab needs both a redirector and a master service in the Run state, and it takes
            // its pipe name from RbsNodeProperties.
            if (props.HasRedirector && OikConn.MasterServiceStatus == CfsDefs.MasterServiceStatus.Run)
            {
              AddTab(builder, 27, tmsConfigTabTitle, PipeNameComponent<ComplexSettings.ComplexSettings>(32, props.PipeName));
            }
          }

          break;
      }
    }
  }

  /// <summary>
  /// A tab uses sequence through sequence+4, so callers space their numbers: tab 7 uses 7–11 and
  /// its content starts at 12.
  /// </summary>
  private static void AddTab(RenderTreeBuilder builder, int sequence, string title, RenderFragment content)
  {
    builder.OpenComponent<TabStripTab>(sequence);
    builder.AddComponentParameter(sequence + 1, "Title", title);
    builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(tabBuilder =>
    {
      tabBuilder.OpenComponent<TabContainer>(sequence + 3);
      tabBuilder.AddAttribute(sequence + 4, "ChildContent", content);
      tabBuilder.CloseComponent();
    }));
    builder.CloseComponent();
  }

  /// <summary>
  /// The returned fragment uses sequence and sequence+1. TComponent must declare a PipeName
  /// parameter, or Blazor throws when it sets that parameter at render.
  /// </summary>
  private static RenderFragment PipeNameComponent<TComponent>(int sequence, string pipeName)
    where TComponent : IComponent
  {
    return builder =>
    {
      builder.OpenComponent<TComponent>(sequence);
      builder.AddComponentParameter(sequence + 1, "PipeName", pipeName);
      builder.CloseComponent();
    };
  }

}
