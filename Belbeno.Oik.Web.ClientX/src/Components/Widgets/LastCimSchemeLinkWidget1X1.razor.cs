/*
 * Renders a navigation tile linking to the scheme held in Infrastructure.CimSchemeContext, or an
 * empty tile of the same size while that context is null. At initialization the component
 * subscribes to PageContextEvent on the event bus and rerenders on each event, so the tile picks
 * up the current context. Dispose removes the same handler from the bus.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class LastCimSchemeLinkWidget1X1 : ComponentBase, IDisposable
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
        var context = Infrastructure.CimSchemeContext;

        // The placeholder div uses sequence numbers 0–1 and the link uses 2–11, so the diff treats
        // the two branches as distinct elements when the context appears or disappears.
        if (context == null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-12 h-12 " + visibility);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", $"/cim/{context.DocId}");
        builder.AddAttribute(4, "class", "w-12 h-12 hover:bg-header-hover-bg " + visibility);
        builder.AddAttribute(5, "title", context.Name);

        builder.OpenElement(6, "img");
        builder.AddAttribute(7, "src", "assets/images/nav/CimScheme.png");
        builder.AddAttribute(8, "alt", context.Name);
        builder.AddAttribute(9, "width", "40");
        builder.AddAttribute(10, "height", "40");
        builder.AddAttribute(11, "class", "m-auto");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        EventBus.Subscribe<PageContextEvent>(UpdateContext);
    }

    /// <summary>
    /// The event payload is unused; the rerender reads the context afresh from Infrastructure.
    /// </summary>
    private void UpdateContext(PageContextEvent pageContextEvent)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        EventBus.Unsubscribe<PageContextEvent>(UpdateContext);
    }
}
