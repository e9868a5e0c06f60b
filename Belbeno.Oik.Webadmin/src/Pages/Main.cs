/*
 * Renders the start page as a tab strip inside a surface container. An information tab is shown to
 * users in the DirectoryAccess role. Two more tabs, a server tree tracer and a thread list, share
 * one AuthorizeView and are shown to users in the Trace role. On initialization the page publishes
 * its title over the event bus. Every tab wraps its content in a TabContainer, and the tree is
 * built by hand with fixed sequence numbers.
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
    [Route("/")]
    public class Main : ComponentBase
    {
        [Inject]
        public IEventBus EventBus { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SurfaceContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(surface =>
            {
                surface.OpenComponent<TelerikTabStrip>(2);
                surface.AddAttribute(3, "ChildContent", (RenderFragment)(tabStrip =>
                {
                    // AuthorizeView renders its fragment only for users holding the named role,
                    // and the authentication state argument is not used. A user with neither role
                    // gets an empty tab strip.
                    tabStrip.OpenComponent<AuthorizeView>(4);
                    tabStrip.AddComponentParameter(5, "Roles", "DirectoryAccess");
                    tabStrip.AddAttribute(6, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<TabStripTab>(7);
                        authorized.AddComponentParameter(8, "Title", L.Main__InfoTab);
                        // The Class parameter sets styling on the tab itself: outline-none here
                        // and flex on the tracer tab below.
                        authorized.AddComponentParameter(9, "Class", "outline-none");
                        authorized.AddAttribute(10, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<TabContainer>(11);
                            tab.AddAttribute(12, "ChildContent", (RenderFragment)(container =>
                            {
                                container.OpenComponent<Info>(13);
                                container.CloseComponent();
                            }));
                            tab.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    tabStrip.CloseComponent();

                    tabStrip.OpenComponent<AuthorizeView>(14);
                    tabStrip.AddComponentParameter(15, "Roles", "Trace");
                    // A single role check guards both the tracer tab and the threads tab. A Trace
                    // user therefore gets both of them after any information tab, and other users
                    // get neither.
                    tabStrip.AddAttribute(16, "ChildContent", (RenderFragment<AuthenticationState>)(context => authorized =>
                    {
                        authorized.OpenComponent<TabStripTab>(17);
                        authorized.AddComponentParameter(18, "Title", L.Main__TreeTraceTab);
                        authorized.AddComponentParameter(19, "Class", "flex");
                        authorized.AddAttribute(20, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<TabContainer>(21);
                            tab.AddAttribute(22, "ChildContent", (RenderFragment)(container =>
                            {
                                container.OpenComponent<ServersTreeTracer>(23);
                                container.CloseComponent();
                            }));
                            tab.CloseComponent();
                        }));
                        authorized.CloseComponent();

                        // Its sequence numbers continue from the tracer tab, 24 to 29, so the two
                        // sibling tabs inside the same fragment never share numbers.
                        authorized.OpenComponent<TabStripTab>(24);
                        authorized.AddComponentParameter(25, "Title", L.Main__ThreadsTab);
                        authorized.AddAttribute(26, "ChildContent", (RenderFragment)(tab =>
                        {
                            tab.OpenComponent<TabContainer>(27);
                            tab.AddAttribute(28, "ChildContent", (RenderFragment)(container =>
                            {
                                container.OpenComponent<ThreadsList>(29);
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
            // The title event is published once per component instance, when it is initialized,
            // not on every render.
            EventBus.Publish(new SetTitleEvent(L.NavPanel__Info));
        }
    }
}
