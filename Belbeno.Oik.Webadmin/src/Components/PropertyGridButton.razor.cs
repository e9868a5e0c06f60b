/*
 * Renders a fixed-width button with the caller's content on the left and an SVG icon on the right,
 * and swaps the icon for its hovered variant while the pointer is over the button. The mouse
 * handlers only set the private icon state. Because each handler is created with this component as
 * receiver, the re-render that follows re-reads InnerIcon, and that redraws the icon.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridButton : ComponentBase
{
    private BelbenoSvgIcons.IconType _iconType = BelbenoSvgIcons.IconType.Default;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter, EditorRequired]
    public IBelbenoSvgIcon Icon { get; set; } = null!;

    /// <summary>
    /// Pulls the caller's class out of the splatted attributes so it can be appended to the
    /// built-in classes. A missing key, or a ToString result of null, gives an empty string.
    /// </summary>
    private string ExtraClasses => AdditionalAttributes is not null && AdditionalAttributes.TryGetValue("class", out var classAttribute)
        ? classAttribute.ToString() ?? string.Empty
        : string.Empty;

    private IBelbenoSvgIcon InnerIcon => _iconType != BelbenoSvgIcons.IconType.Default
        ? BelbenoSvgIcons.SelectIcon(Icon, _iconType)
        : Icon;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // Splatted attributes come after "type" but before the fixed "class" and mouse handlers,
        // and Blazor keeps the last value of a repeated attribute name. A caller can therefore
        // override the type, but not the class or the handlers, which is why ExtraClasses is
        // concatenated instead.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddAttribute(3, "class", "flex items-center justify-between w-[296px] h-8\n               text-base text-text-color rounded \n               bg-property-grid-button-bg\n               active:bg-property-grid-button-active-bg\n               hover:bg-property-grid-button-hover-bg\n               disabled:bg-property-grid-button-disabled-bg\n               focus:outline-none \n               transition duration-300 disabled:cursor-not-allowed " + ExtraClasses);
        builder.AddAttribute(4, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _iconType = BelbenoSvgIcons.IconType.Hovered; }));
        builder.AddAttribute(5, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _iconType = BelbenoSvgIcons.IconType.Default; }));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex flex-grow items-center justify-center");
        builder.AddContent(8, ChildContent);
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex justify-center items-center \n                h-8 w-[50px] \n                rounded-r\n                bg-transparent");
        builder.OpenComponent<BelbenoSvgIcon>(12);
        builder.AddComponentParameter(13, "class", "fill-svg-fill h-[18px] w-[18px]");
        builder.AddComponentParameter(14, "Icon", InnerIcon);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
