/*
 * Code-behind for the settings page; on initialization its only job is publishing the page title.
 */
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Telerik.Blazor.Components;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Pages;

public partial class Settings : OikPage
{
    protected override void OnInitialized()
    {
        // Blazor calls this once on initialization, and the localized settings label goes out as a
        // SetTitleEvent on EventBus.
        EventBus.Publish(new SetTitleEvent(L.NavPanel__Settings));
    }
}
