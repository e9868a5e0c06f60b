/*
 * Renders a navigation tile: a link to /events-archive wrapping a 40×40 icon, with the localized
 * events archive label as tooltip and alt text. Only the required Config parameter is read, and it
 * is read on each render.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class EventsArchiveLinkWidget1X1 : ComponentBase
{
    [Parameter][EditorRequired]
    public required WidgetConfig Config { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // IsHiddenOnMobile switches the classes so the tile is hidden below the md breakpoint and
        // shown as flex from there up; without it the tile is flex everywhere.
        var visibility = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";

        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", "/events-archive");
        builder.AddAttribute(2, "class", "w-12 h-12 hover:bg-header-hover-bg " + visibility);
        builder.AddAttribute(3, "title", L.Nav_EventsArchive);

        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "src", "assets/images/nav/EventsArchive.png");
        builder.AddAttribute(6, "alt", L.Nav_EventsArchive);
        builder.AddAttribute(7, "width", "40");
        builder.AddAttribute(8, "height", "40");
        builder.AddAttribute(9, "class", "m-auto");
        builder.CloseElement();

        builder.CloseElement();
    }
}
