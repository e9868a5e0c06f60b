/*
 * Renders the journals page as a tab strip. Each tab is guarded by its own AuthorizeView role: the
 * main service log for Trace, the security and admin audit logs for ReadSecurityLog and
 * ReadAdminLog, and then one event archive tab per server for ServersAccess. OnInitialized
 * publishes the page title. It also fills the list of archive tabs from the children of the
 * connection's root node before the first render, and BuildRenderTree reads that list. The archive
 * tabs therefore reflect the tree as it stood when the page was created.
 */
using System.Collections.Generic;
using System.Linq;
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

namespace Belbeno.Oik.Webadmin.Pages
{
    [Route("/journals")]
    public class Journals : OikPage
    {
        /// <summary>
        /// Filled only in OnInitialized and never cleared. Each entry becomes one TmEventLog tab,
        /// in list order.
        /// </summary>
        private readonly List<TmTabPresentation> _tmJournalPresentations = new List<TmTabPresentation>();

        [Inject]
        public IEventBus EventBus { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SurfaceContainer>(0);
            // Passes a flex class so the surface can grow to fill the space left by the page
            // layout.
            builder.AddComponentParameter(1, "class", "flex flex-grow");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(surface =>
            {
                surface.OpenComponent<TelerikTabStrip>(3);
                surface.AddAttribute(4, "ChildContent", (RenderFragment)(tabStrip =>
                {
                    tabStrip.OpenComponent<AuthorizeView>(5);
                    tabStrip.AddComponentParameter(6, "Roles", "Trace");
                    tabStrip.AddAttribute(7, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<TabStripTab>(8);
                        authorized.AddComponentParameter(9, "Title", L.Journals__MainLog);
                        authorized.AddAttribute(10, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<MasterServiceLog>(11);
                            tab.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    tabStrip.CloseComponent();

                    tabStrip.OpenComponent<AuthorizeView>(12);
                    tabStrip.AddComponentParameter(13, "Roles", "ReadSecurityLog");
                    tabStrip.AddAttribute(14, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<TabStripTab>(15);
                        authorized.AddComponentParameter(16, "Title", L.Journals__SecurityLog);
                        authorized.AddAttribute(17, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<AuditLog>(18);
                            // The same AuditLog component serves both audit tabs. Only the LogType
                            // parameter separates them: Security here, Admin in the next block.
                            tab.AddComponentParameter(19, "LogType", AuditLog.AuditTypes.Security);
                            tab.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    tabStrip.CloseComponent();

                    tabStrip.OpenComponent<AuthorizeView>(20);
                    tabStrip.AddComponentParameter(21, "Roles", "ReadAdminLog");
                    tabStrip.AddAttribute(22, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<TabStripTab>(23);
                        authorized.AddComponentParameter(24, "Title", L.Journals__AdminLog);
                        authorized.AddAttribute(25, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<AuditLog>(26);
                            tab.AddComponentParameter(27, "LogType", AuditLog.AuditTypes.Admin);
                            tab.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    tabStrip.CloseComponent();

                    tabStrip.OpenComponent<AuthorizeView>(28);
                    tabStrip.AddComponentParameter(29, "Roles", "ServersAccess");
                    // One AuthorizeView wraps every archive tab, so a ServersAccess user sees all
                    // of them and any other user sees none. With an empty list it renders nothing.
                    tabStrip.AddAttribute(30, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        foreach (TmTabPresentation presentation in _tmJournalPresentations)
                        {
                            // Sequence numbers 31 to 35 repeat on each pass of the loop. That is
                            // the usual pattern for loops in a render tree and is not an error.
                            authorized.OpenComponent<TabStripTab>(31);
                            authorized.AddComponentParameter(32, "Title", presentation.TabTitle);
                            authorized.AddAttribute(33, "ChildContent", (RenderFragment)(tab =>
                            {
                                tab.OpenComponent<TmEventLog>(34);
                                tab.AddComponentParameter(35, "PipeName", presentation.PipeName);
                                tab.CloseComponent();
                            }));
                            authorized.CloseComponent();
                        }
                    }));
                    tabStrip.CloseComponent();
                }));
                surface.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            EventBus.Publish(new SetTitleEvent(L.NavPanel__Journals));
            // If the root or its children are missing, the method returns early after publishing
            // the title. The list stays empty and no archive tab is rendered.
            if (OikConn.MS_Root?.Children == null)
            {
                return;
            }

            // Only direct children of the root whose normalized program name is "pcsrv" are taken.
            // Deeper nodes are not searched.
            foreach (var msTreeNode in OikConn.MS_Root.Children.Where(item => item.NormalizedProgName() == "pcsrv"))
            {
                // A node whose Properties is not ChildNodeProperties has no pipe name to read, so
                // it is skipped without adding a tab.
                if (msTreeNode.Properties is not ChildNodeProperties prop)
                {
                    continue;
                }

                // The localized template is formatted with the pipe name as its first argument.
                // For pipe name P the title is that template with P filled in.
                _tmJournalPresentations.Add(new TmTabPresentation()
                {
                    PipeName = prop.PipeName,
                    TabTitle = string.Format(L.Journals__EventsArchive, prop.PipeName),
                    Type = TmTabType.Tms
                });
            }
        }
    }
}
