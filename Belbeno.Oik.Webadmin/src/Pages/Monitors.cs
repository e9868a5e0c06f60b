/*
 * Renders the monitors page. For users in the ServersAccess role it shows one tab per server node
 * and one tab per delta child of that node. Each tab is drawn with a component chosen by the
 * entry's type. OnInitializedAsync publishes the page title and then runs Update, which walks the
 * connection's node tree once and fills the list of tab entries. BuildRenderTree only reads that
 * list. A server's delta tabs follow directly after its own tab, because Update adds them in that
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;

namespace Belbeno.Oik.Webadmin.Pages
{
    [Route("/monitors")]
    public class Monitors : OikPage
    {
        /// <summary>
        /// Filled once by Update during initialization and never cleared. Its order is the order of
        /// the tabs.
        /// </summary>
        private readonly List<TmTabPresentation> _monitorPresentations = new List<TmTabPresentation>();

        [Inject]
        public IEventBus EventBus { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SurfaceContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(surface =>
            {
                surface.OpenComponent<AuthorizeView>(2);
                surface.AddComponentParameter(3, "Roles", "ServersAccess");
                // Here the whole tab strip sits inside the AuthorizeView. A user without
                // ServersAccess therefore gets no strip at all, not an empty one.
                surface.AddAttribute(4, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                {
                    authorized.OpenComponent<TelerikTabStrip>(5);
                    authorized.AddAttribute(6, "ChildContent", (RenderFragment)(tabStrip =>
                    {
                        foreach (TmTabPresentation presentation in _monitorPresentations)
                        {
                            tabStrip.OpenComponent<TabStripTab>(7);
                            tabStrip.AddComponentParameter(8, "Title", presentation.TabTitle);
                            tabStrip.AddAttribute(9, "ChildContent", (RenderFragment)(tab =>
                            {
                                tab.OpenComponent<StripTabContainer>(10);
                                tab.AddAttribute(11, "ChildContent", (RenderFragment)(container =>
                                {
                                    // The entry's Type chooses the monitor component. Both monitor
                                    // kinds receive only the pipe name stored in the entry.
                                    switch (presentation.Type)
                                    {
                                        case TmTabType.Tms:
                                            container.OpenComponent<Components.TmsMonitor.TmsMonitor>(12);
                                            container.AddComponentParameter(13, "PipeName", presentation.PipeName);
                                            container.CloseComponent();
                                            break;
                                        case TmTabType.Delta:
                                            container.OpenComponent<Components.DeltaMonitor.DeltaMonitor>(14);
                                            container.AddComponentParameter(15, "PipeName", presentation.PipeName);
                                            container.CloseComponent();
                                            break;
                                        // Reached only by a Type other than Tms or Delta, which
                                        // Update never sets. The tab then shows a localized notice
                                        // in its place.
                                        default:
                                            container.OpenElement(16, "div");
                                            container.AddContent(17, L.Monitors__MonitorTypeUnknown);
                                            container.CloseElement();
                                            break;
                                    }
                                }));
                                tab.CloseComponent();
                            }));
                            tabStrip.CloseComponent();
                        }
                    }));
                    authorized.CloseComponent();
                }));
                surface.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            EventBus.Publish(new SetTitleEvent(L.NavPanel__Monitors));
            // Update runs after the title is published and before the first render that uses the
            // list. Awaiting it costs nothing because it returns a completed task.
            await Update();
        }

        private Task Update()
        {
            // With no root or no children, no tabs are added and the strip stays empty.
            if (OikConn.MS_Root?.Children == null)
            {
                return Task.CompletedTask;
            }

            // Only direct children of the root with the normalized name "pcsrv" become server
            // tabs. Nodes without ChildNodeProperties are skipped, along with their delta
            // children.
            foreach (var msTreeNode in OikConn.MS_Root.Children.Where(item => item.NormalizedProgName() == "pcsrv"))
            {
                if (msTreeNode.Properties is not ChildNodeProperties prop)
                {
                    continue;
                }

                _monitorPresentations.Add(new TmTabPresentation()
                {
                    PipeName = prop.PipeName,
                    TabTitle = $"{LocalizationUtil.GetMsTreeNodeName(msTreeNode.ProgName)} {prop.PipeName}",
                    Type = TmTabType.Tms
                });

                // A server with no children still keeps its own tab and just gets no delta tabs.
                if (msTreeNode.Children == null)
                {
                    continue;
                }
                // The index restarts at 0 for each server and counts only the delta_pc children
                // that are kept. For example, if the second of three such children lacks
                // ChildNodeProperties, the first and third get indices 0 and 1.
                var curDeltaIndex = 0;
                foreach (var childNode in msTreeNode.Children.Where(child => child.NormalizedProgName() == "delta_pc"))
                {
                    if (childNode.Properties is not ChildNodeProperties)
                    {
                        continue;
                    }
                    // The delta pipe name is derived from the parent server's pipe name and the
                    // index, not from the child node's own properties.
                    var deltaPipeName = TmConnectionUtil.GetDeltaPipeName(prop.PipeName, curDeltaIndex);
                    // Any '$' becomes a space in the tab title only. The PipeName handed to
                    // DeltaMonitor keeps the original characters.
                    var deltaTabName = deltaPipeName.Replace('$', ' ');
                    _monitorPresentations.Add(new TmTabPresentation()
                    {
                        PipeName = deltaPipeName,
                        TabTitle = $"{LocalizationUtil.GetMsTreeNodeName(childNode.ProgName)} {deltaTabName}",
                        Type = TmTabType.Delta
                    });
                    curDeltaIndex++;
                }
            }
            return Task.CompletedTask;
        }
    }
}
