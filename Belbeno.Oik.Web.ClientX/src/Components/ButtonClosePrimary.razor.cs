/*
 * Gives the primary-styled close button the same click hook. The parent supplies the handler, and
 * an unbound callback does nothing.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public partial class ButtonClosePrimary
    {
        [Parameter]
        public EventCallback OnClick { get; set; }
    }
}
