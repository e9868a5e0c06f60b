/*
 * Renders a navigation tile: a link to /documents wrapping a 40×40 icon, with the localized
 * document catalog label as both tooltip and alt text. Its only input is the required Config
 * parameter, which is read on every render.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class DocumentCatalogLinkWidget1X1 : ComponentBase
{
    [Parameter][EditorRequired]
    public required WidgetConfig Config { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With IsHiddenOnMobile set, the tile is hidden below the md breakpoint and is flex from
        // that breakpoint up; otherwise it is flex at every width.
        var visibility = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";

        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", "/documents");
        builder.AddAttribute(2, "class", "w-12 h-12 hover:bg-header-hover-bg " + visibility);
        builder.AddAttribute(3, "title", L.Nav_DocumentCatalog);

        builder.OpenElement(4, "img");
        builder.AddAttribute(5, "src", "assets/images/nav/DocumentCatalog.png");
        builder.AddAttribute(6, "alt", L.Nav_DocumentCatalog);
        builder.AddAttribute(7, "width", "40");
        builder.AddAttribute(8, "height", "40");
        builder.AddAttribute(9, "class", "m-auto");
        builder.CloseElement();

        builder.CloseElement();
    }
}
