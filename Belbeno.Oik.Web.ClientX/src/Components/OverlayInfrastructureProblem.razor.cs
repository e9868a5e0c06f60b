/*
 * Blocks the page with a full-screen overlay showing a warning icon, a localized
 * infrastructure-problem message and a button that calls the navigation service's Refresh. No
 * OnClick or OnKeyDown is given to the overlay, so clicking the backdrop or pressing a key leaves
 * it in place. Within this component, the button is the only action offered.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Resources;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using Telerik.FontIcons;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class OverlayInfrastructureProblem : ComponentBase
{
    [Inject]
    private INavService NavService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Overlay>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "text-center");

            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "flex items-center text-white text-xl");
            content.OpenComponent<TelerikFontIcon>(6);
            // The enum value is cast to a nullable FontIcon before being passed as the Icon
            // parameter.
            content.AddComponentParameter(7, "Icon", (FontIcon?)FontIcon.ExclamationCircle);
            content.CloseComponent();
            content.AddMarkupContent(8, "\r\n      ");
            content.OpenElement(9, "span");
            content.AddAttribute(10, "class", "m-2");
            content.AddContent(11, Localization.L.Overlay_InfrastructureProblem);
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(12, "\r\n    ");
            content.OpenElement(13, "div");
            content.OpenComponent<ButtonPrimary>(14);
            // EventCallback.Factory binds NavService.Refresh with this component as the receiver,
            // so a click runs Refresh and then lets this component re-render.
            content.AddComponentParameter(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavService.Refresh));
            content.AddAttribute(16, "ChildContent", (RenderFragment)(buttonContent =>
            {
                // The button label is a fixed literal, unlike the message above, which comes from
                // the localization resources.
                buttonContent.AddMarkupContent(17, "Перезагрузить страницу");
            }));
            content.CloseComponent();
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
