/*
 * Alerts monitor at /sa/alerts, rendered in the standalone layout. It requires only
 * authentication, not the Events policy, and sets just a title.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Alerts;

[Authorize]
[Layout(typeof(StandaloneLayout))]
[Route("/sa/alerts")]
public partial class AlertsMonitorStandalonePage : OikStandalonePage
{
    protected override void OnInitialized()
    {
        SetTitle(L.Nav_AlertsMonitor);
    }
}
