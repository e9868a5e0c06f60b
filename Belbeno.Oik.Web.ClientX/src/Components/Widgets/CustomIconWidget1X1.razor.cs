/*
 * Renders a square box showing the custom icon from the widget config. The icon's URL becomes the
 * image source, and its title serves as both alt text and tooltip. When Config.CustomIcon is null,
 * both the source and the text are empty strings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Components.Widgets;

[Authorize]
public class CustomIconWidget1X1 : ComponentBase
{
    [Parameter, EditorRequired]
    public WidgetConfig Config { get; set; } = null!;

    /// <summary>
    /// Both properties fall back to empty strings when CustomIcon is null, so the img still
    /// renders, just with an empty src.
    /// </summary>
    private string Icon => Config.CustomIcon?.Url ?? string.Empty;
    private string Title => Config.CustomIcon?.Title ?? string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var visibilityClass = Config.IsHiddenOnMobile ? "hidden md:flex" : "flex";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-12 h-12 " + visibilityClass);

        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "src", Icon);
        builder.AddAttribute(4, "class", "m-auto");
        builder.AddAttribute(5, "alt", Title);
        builder.AddAttribute(6, "title", Title);
        builder.CloseElement();

        builder.CloseElement();
    }
}
