/*
 * Renders a 12-by-12 header tile linking to the document in the injected infrastructure's
 * PdfContext, or an empty tile of the same size when PdfContext is null. OnInitialized subscribes
 * to PageContextEvent, and each event only re-renders so the tile rereads PdfContext; Dispose
 * removes that handler. Config must be set before the first render, since both branches read
 * IsHiddenOnMobile.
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
    public class LastPdfLinkWidget1X1 : ComponentBase, IDisposable
    {
        /// <summary>
        /// The placeholder uses sequence numbers 0–1 and the link 2–11, so Blazor's diff sees a
        /// switch between branches as one element replaced by another.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Infrastructure.PdfContext == null)
            {
                //Placeholder
                __builder.OpenElement(0, "div");
                // When IsHiddenOnMobile is true, the Tailwind classes hide the tile below the md
                // breakpoint and show it as flex from md up.
                __builder.AddAttribute(1, "class", $"w-12 h-12 { (Config.IsHiddenOnMobile ? "hidden md:flex" : "flex") }");
                __builder.CloseElement();

                return;
            }

            __builder.OpenElement(2, "a");
            __builder.AddAttribute(3, "href", $"/pdf/{ Infrastructure.PdfContext.DocId }");
            __builder.AddAttribute(4, "class", $"w-12 h-12 hover:bg-header-hover-bg { (Config.IsHiddenOnMobile ? "hidden md:flex" : "flex") }");
            __builder.AddAttribute(5, "title", Infrastructure.PdfContext.Name);

            __builder.OpenElement(6, "img");
            __builder.AddAttribute(7, "src", "assets/images/nav/Pdf.png");
            __builder.AddAttribute(8, "alt", Infrastructure.PdfContext.Name);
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
            EventBus.Unsubscribe<PageContextEvent>(this.UpdateContext);
        }
    }
}
