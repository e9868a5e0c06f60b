/*
 * Routed alerts monitor page at /alerts, open only to authenticated users who meet the Events
 * policy. On initialization it sets the page title and the alerts icon.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Alerts;

[Authorize]
[Authorize(Policy = "Events")]
[Route("/alerts")]
public partial class AlertsMonitorPage : OikPage
{
    protected override void OnInitialized()
    {
        SetTitleAndIcon(L.Nav_AlertsMonitor, PageIcon.Alerts);
    }
}
