/*
 * Renders a ButtonSquareToggle whose content stacks two SVG icons, a trace base and its endpoints,
 * with classes that depend on IsActive. Clicked, Disabled and the captured caller attributes are
 * forwarded to ButtonSquareToggle as named parameters, and the two icons are supplied as its
 * ChildContent.
 */
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonMonitorTrace : ComponentBase
    {
        [Parameter, EditorRequired] public bool IsActive { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter] public bool Disabled { get; set; } = false;

        [Parameter] public EventCallback<MouseEventArgs> Clicked { get; set; } = default!;


        /// <summary>
        /// When active this gives "w-full h-full fill-button-color"; when inactive it gives "w-full
        /// h-full fill-button-toggle-fill".
        /// </summary>
        private string BaseClasses => "w-full h-full "
            + (IsActive ? "fill-button-color" : "fill-button-toggle-fill");


        /// <summary>
        /// The endpoints icon is positioned absolutely so it lies over the base icon. When active
        /// this gives "absolute w-full h-full animate-trace", with no fill class of its own. When
        /// inactive it uses the same toggle fill as the base, so both parts look alike.
        /// </summary>
        private string EndpointsClasses => "absolute w-full h-full "
            + (IsActive ? "animate-trace" : "fill-button-toggle-fill");


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<ButtonSquareToggle>(0);
            builder.AddComponentParameter(1, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
            builder.AddComponentParameter(2, "Disabled", Disabled);
            builder.AddComponentParameter(3, "AdditionalAttributes", AdditionalAttributes);
            builder.AddAttribute(4, "ChildContent", RenderFragmentButtonIcon());
            builder.CloseComponent();
        }
        RenderFragment RenderFragmentButtonIcon()
        {
            return builder =>
            {
                builder.OpenComponent<BelbenoSvgIcon>(5);
                builder.AddComponentParameter(6, "class", BaseClasses);
                builder.AddComponentParameter(7, "Icon", BelbenoSvgIcons.TraceBase);
                builder.CloseComponent();

                builder.AddMarkupContent(8, @"
  
  ");
                builder.OpenComponent<BelbenoSvgIcon>(9);
                builder.AddComponentParameter(10, "class", EndpointsClasses);
                builder.AddComponentParameter(11, "Icon", BelbenoSvgIcons.TraceEndpoints);
                builder.CloseComponent();
            };
        }
    }
}
