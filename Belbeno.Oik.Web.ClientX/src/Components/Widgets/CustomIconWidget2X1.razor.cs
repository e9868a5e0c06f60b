/*
 * Renders the custom icon from the widget config inside a box twice as wide as it is tall. The
 * icon's URL becomes the image source, and its title serves as both alt text and tooltip. A null
 * CustomIcon gives an empty source and empty text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class CustomIconWidget2X1 : ComponentBase
{
    [Parameter, EditorRequired]
    public WidgetConfig Config { get; set; } = null!;

    private string Icon => Config.CustomIcon?.Url ?? string.Empty;
    private string Title => Config.CustomIcon?.Title ?? string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var visibilityClass = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";

        builder.OpenElement(0, "div");
        // w-24 doubles the width of the square 1x1 variant's w-12, while the height stays h-12.
        builder.AddAttribute(1, "class", "w-24 h-12 " + visibilityClass);

        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "src", Icon);
        builder.AddAttribute(4, "class", "m-auto");
        builder.AddAttribute(5, "alt", Title);
        builder.AddAttribute(6, "title", Title);
        builder.CloseElement();

        builder.CloseElement();
    }
}
