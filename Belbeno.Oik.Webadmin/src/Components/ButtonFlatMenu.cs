/*
 * Renders a ButtonFlatIcon showing the SubMenu icon, and its clicks are routed to HandleMenuClick,
 * which reports the click position through OnMenuClick.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components
{
    public partial class ButtonFlatMenu : ComponentBase
    {
        [Parameter] public EventCallback<ButtonFlatMenuClickedArgs> OnMenuClick { get; set; }

        [Parameter] public bool Disabled { get; set; } = false;


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<ButtonFlatIcon>(0);
            builder.AddComponentParameter(1, "Icon", BelbenoSvgIcons.SubMenu);
            // disabled and onclick are not parameters of ButtonFlatIcon, so they are captured into
            // its AdditionalAttributes and end up on the rendered button element.
            builder.AddComponentParameter(2, "disabled", Disabled);
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMenuClick));
            builder.CloseComponent();
        }
    }
}
