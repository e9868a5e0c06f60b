/*
 * Renders a square header link to the alerts page, with a 40-pixel navigation icon centred inside
 * it. Whether the link is hidden on small screens comes from the widget config. The link's tooltip
 * and the image's alt text both use the same localized label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class AlertsLinkWidget1X1 : ComponentBase
{
    [Parameter, EditorRequired]
    public WidgetConfig Config { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With IsHiddenOnMobile set, the link is hidden below the md breakpoint and shown as flex
        // from md up. Otherwise it is always flex.
        var visibilityClass = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";

        // Sequence numbers are fixed literals from 0 to 9, so the renderer can match the anchor
        // and the image across renders.
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", "/alerts");
        builder.AddAttribute(2, "class", "w-12 h-12 hover:bg-header-hover-bg " + visibilityClass);
        builder.AddAttribute(3, "title", L.Nav_AlertsMonitor);

        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "src", "assets/images/nav/Alerts.png");
        builder.AddAttribute(6, "alt", L.Nav_AlertsMonitor);
        builder.AddAttribute(7, "width", "40");
        builder.AddAttribute(8, "height", "40");
        builder.AddAttribute(9, "class", "m-auto");
        builder.CloseElement();

        builder.CloseElement();
    }
}
