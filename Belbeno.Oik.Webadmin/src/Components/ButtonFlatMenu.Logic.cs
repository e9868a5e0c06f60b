/*
 * Turns a mouse click on the menu button into a ButtonFlatMenuClickedArgs that holds the pointer's
 * viewport coordinates, then awaits the OnMenuClick callback with it.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components
{
    public partial class ButtonFlatMenu
    {
        [Inject] public IJsInterop? JsInterop { get; set; }


        private async Task HandleMenuClick(MouseEventArgs e)
        {
            ButtonFlatMenuClickedArgs clickedArgs = new()
            {
                PositionX = e.ClientX,
                PositionY = e.ClientY
            };

            await OnMenuClick.InvokeAsync(clickedArgs);
        }
    }
}
