/*
 * Renders a navigation tile linking to the dashboard held in Infrastructure.ExcelDashboardContext,
 * or a same-size empty tile while that context is null. It subscribes to PageContextEvent in
 * OnInitialized and rerenders on each event, so the link follows the latest context. Dispose
 * unsubscribes the same handler.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class LastExcelDashboardLinkWidget1X1 : ComponentBase, IDisposable
{
    [Parameter][EditorRequired]
    public required WidgetConfig Config { get; set; }

    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;

    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var visibility = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";
        var context = Infrastructure.ExcelDashboardContext;

        // Without a context there is nothing to link to, so only a sized div is emitted; its
        // sequence numbers 0–1 never overlap the link's 2–11.
        if (context == null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-12 h-12 " + visibility);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(2, "a");
        // The document id forms the route, so DocId 15 gives /excel/15; the context's Name is
        // reused as both tooltip and alt text.
        builder.AddAttribute(3, "href", $"/excel/{context.DocId}");
        builder.AddAttribute(4, "class", "w-12 h-12 hover:bg-header-hover-bg " + visibility);
        builder.AddAttribute(5, "title", context.Name);

        builder.OpenElement(6, "img");
        builder.AddAttribute(7, "src", "assets/images/nav/ExcelDashboard.png");
        builder.AddAttribute(8, "alt", context.Name);
        builder.AddAttribute(9, "width", "41");
        builder.AddAttribute(10, "height", "40");
        builder.AddAttribute(11, "class", "m-auto");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        EventBus.Subscribe<PageContextEvent>(UpdateContext);
    }

    private void UpdateContext(PageContextEvent pageContextEvent)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        EventBus.Unsubscribe<PageContextEvent>(UpdateContext);
    }
}
