/*
 * Renders the files page: a surface container holding a tab strip with one backup and restore tab.
 * That tab is emitted only for users in the DirectoryAccess role. On initialization the page
 * publishes its title over the injected event bus. The markup is built by hand with
 * RenderTreeBuilder, each ChildContent given as a nested RenderFragment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Pages
{
    [Route("/files")]
    public class Files : ComponentBase
    {
        [Inject]
        public IEventBus EventBus { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SurfaceContainer>(0);
            // Each ChildContent lambda builds into its own builder, and each Open call is paired
            // with a Close call in the same lambda. Sequence numbers are fixed literals so Blazor
            // can match the tree between renders.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(surface =>
            {
                surface.OpenComponent<TelerikTabStrip>(2);
                surface.AddAttribute(3, "ChildContent", (RenderFragment)(tabStrip =>
                {
                    tabStrip.OpenComponent<AuthorizeView>(4);
                    tabStrip.AddComponentParameter(5, "Roles", "DirectoryAccess");
                    // AuthorizeView renders this fragment only when the user holds the role. The
                    // authentication state argument is unused, so a user without the role sees an
                    // empty tab strip.
                    tabStrip.AddAttribute(6, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<TabStripTab>(7);
                        authorized.AddComponentParameter(8, "Title", L.Files__Backups);
                        authorized.AddAttribute(9, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<TabContainer>(10);
                            tab.AddAttribute(11, "ChildContent", (RenderFragment)(container =>
                            {
                                container.OpenComponent<BackupRestore>(12);
                                container.CloseComponent();
                            }));
                            tab.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    tabStrip.CloseComponent();
                }));
                surface.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // OnInitialized runs once per component instance, so the title event is published once
            // when the page is created, not on every render.
            EventBus.Publish(new SetTitleEvent(L.NavPanel__Files));
        }
    }
}
