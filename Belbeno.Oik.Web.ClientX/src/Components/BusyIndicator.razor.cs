/*
 * Carries the text for a busy overlay. It falls back to the localized default message when the
 * parent sets none.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public partial class BusyIndicator
    {
        [Parameter]
        public string BusyContent { get; set; } = L.Overlay_BusyIndicator_DefaultContent;
    }
}
