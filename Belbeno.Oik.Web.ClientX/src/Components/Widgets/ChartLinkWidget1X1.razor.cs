/*
 * Renders a square link to the chart page, adding the current chart context's TmString to the path
 * when there is one. It reads Infrastructure.ChartContext at render time. It subscribes to
 * PageContextEvent on the event bus so that each context change triggers a re-render and a fresh
 * href. The handler is added in OnInitialized and removed in Dispose, and both calls use the same
 * method.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class ChartLinkWidget1X1 : ComponentBase, IDisposable
{
    [Parameter, EditorRequired]
    public WidgetConfig Config { get; set; } = null!;

    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;

    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // If TmString is "abc", contextPath is "/abc" and the href becomes "/chart/abc". A null
        // ChartContext or an empty TmString leaves the href as "/chart".
        var contextPath = Infrastructure.ChartContext != null && Infrastructure.ChartContext.TmString != string.Empty
            ? "/" + Infrastructure.ChartContext?.TmString
            : "";
        var visibilityClass = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";

        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", "/chart" + contextPath);
        builder.AddAttribute(2, "class", "w-12 h-12 hover:bg-header-hover-bg " + visibilityClass);
        builder.AddAttribute(3, "title", L.Nav_Chart);

        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "src", "assets/images/nav/Chart.png");
        builder.AddAttribute(6, "alt", L.Nav_Chart);
        builder.AddAttribute(7, "width", "40");
        builder.AddAttribute(8, "height", "40");
        builder.AddAttribute(9, "class", "m-auto");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // UpdateContext is registered here and passed again to Unsubscribe in Dispose, so the two
        // calls must keep naming the same handler.
        EventBus.Subscribe<PageContextEvent>(UpdateContext);
    }

    /// <summary>
    /// Ignores the event payload. It only asks for a re-render, and BuildRenderTree then re-reads
    /// ChartContext.
    /// </summary>
    private void UpdateContext(PageContextEvent _)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        EventBus.Unsubscribe<PageContextEvent>(UpdateContext);
    }
}
