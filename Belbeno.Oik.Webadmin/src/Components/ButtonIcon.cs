/*
 * Renders a ButtonSquare whose content is an SVG icon sized to fill it. The Clicked callback and
 * the captured caller attributes are forwarded to ButtonSquare as named parameters. The icon is
 * supplied as its ChildContent fragment, which RenderFragmentButtonIcon builds.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components
{
    public class ButtonIcon : ComponentBase
    {
        [Parameter, EditorRequired] public IBelbenoSvgIcon? Icon { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        [Parameter] public EventCallback<MouseEventArgs> Clicked { get; set; }


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<ButtonSquare>(0);
            builder.AddComponentParameter(1, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked));
            builder.AddComponentParameter(2, "AdditionalAttributes", AdditionalAttributes);
            builder.AddAttribute(3, "ChildContent", RenderFragmentButtonIcon());
            builder.CloseComponent();
        }
        /// <summary>
        /// Icon is read when the returned fragment runs, not when the fragment is created, so the
        /// icon drawn matches the parameter value at render time.
        /// </summary>
        RenderFragment RenderFragmentButtonIcon()
        {
            return builder =>
            {
                builder.OpenComponent<BelbenoSvgIcon>(4);
                builder.AddComponentParameter(5, "class", "w-full h-full fill-svg-fill");
                builder.AddComponentParameter(6, "Icon", Icon);
                builder.CloseComponent();
            };
        }
    }
}
