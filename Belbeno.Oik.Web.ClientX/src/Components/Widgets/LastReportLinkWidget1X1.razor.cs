/*
 * Shows a 12-by-12 tile in the header that links to the document held in the infrastructure's
 * ReportContext, with an empty tile of equal size in its place while ReportContext is null. Each
 * PageContextEvent from the event bus triggers a re-render, which reads ReportContext again. The
 * subscription made in OnInitialized is removed in Dispose with the same method group.
 */
using System;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets
{
    [Authorize]
    public class LastReportLinkWidget1X1 : ComponentBase, IDisposable
    {
        /// <summary>
        /// The branches keep separate sequence ranges (0–1 and 2–11), so Blazor's diff never
        /// matches the placeholder div against the anchor.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Infrastructure.ReportContext == null)
            {
                //Placeholder
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", $"w-12 h-12 { (Config.IsHiddenOnMobile ? "hidden md:flex" : "flex") }");
                __builder.CloseElement();

                return;
            }

            __builder.OpenElement(2, "a");
            // A ReportContext with DocId 42 yields the link "/report/42".
            __builder.AddAttribute(3, "href", $"/report/{ Infrastructure.ReportContext.DocId }");
            __builder.AddAttribute(4, "class", $"w-12 h-12 hover:bg-header-hover-bg { (Config.IsHiddenOnMobile ? "hidden md:flex" : "flex") }");
            __builder.AddAttribute(5, "title", Infrastructure.ReportContext.Name);

            __builder.OpenElement(6, "img");
            __builder.AddAttribute(7, "src", "assets/images/nav/Report.png");
            __builder.AddAttribute(8, "alt", Infrastructure.ReportContext.Name);
            __builder.AddAttribute(9, "width", "40");
            __builder.AddAttribute(10, "height", "40");
            __builder.AddAttribute(11, "class", "m-auto");
            __builder.CloseElement(); // img

            __builder.CloseElement(); // a
        }

        [Parameter, EditorRequired]
        public WidgetConfig Config { get; set; } = null!;

        [Inject]
        private IInfrastructure Infrastructure { get; set; } = null!;

        [Inject]
        private IEventBus EventBus { get; set; } = null!;

        protected override void OnInitialized()
        {
            EventBus.Subscribe<PageContextEvent>(this.UpdateContext);
        }

        private void UpdateContext(PageContextEvent pageContextEvent)
        {
            this.StateHasChanged();
        }

        public void Dispose()
        {
            // Without this call the bus would keep calling UpdateContext on this component after
            // it has left the page.
            EventBus.Unsubscribe<PageContextEvent>(this.UpdateContext);
        }
    }
}
