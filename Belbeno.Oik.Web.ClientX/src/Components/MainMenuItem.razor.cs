/*
 * Renders one navigation row as a NavLink containing an icon cell and a truncated white title. The
 * title is also passed to the link as its hover tooltip.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class MainMenuItem : ComponentBase
{
    [Parameter, EditorRequired]
    public string Href { get; set; } = string.Empty;
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;
    [Parameter, EditorRequired]
    public string Icon { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // NavLink passes the href, class and title values on as attributes of its anchor and adds
        // its active class when the current URL matches.
        builder.OpenComponent<NavLink>(0);
        builder.AddComponentParameter(1, "href", Href);
        builder.AddComponentParameter(2, "class", "h-10 flex items-center hover:bg-header-hover-bg");
        builder.AddComponentParameter(3, "title", Title);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            if (!string.IsNullOrEmpty(Icon))
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "w-10 h-10 bg-center bg-no-repeat");
                // The icon name becomes a file name, so "Home" loads assets/images/nav/Home.png.
                content.AddAttribute(7, "style", "background-image: url('assets/images/nav/" + Icon + ".png')");
                content.CloseElement();
            }
            else
            {
                // An empty icon still takes the same w-10 h-10 box as an image, so titles stay
                // aligned across rows.
                content.AddMarkupContent(8, "<div class=\"w-10 h-10\"></div>");
            }
            content.OpenElement(9, "div");
            content.AddAttribute(10, "class", "flex-1 ml-2 text-sm text-white truncate");
            content.AddContent(11, Title);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
