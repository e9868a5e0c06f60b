/*
 * Toggle for one alert importance level. ApplyImportanceFilter flips whether that importance is
 * shown in the filter object the parent passes in, then raises FilterUpdated so the parent can
 * react.
 */
using Belbeno.Oik.Web.ClientX.Models.Alerts;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Alerts;

[Authorize]
public partial class ButtonToggleImpFilter : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public AlertsFilter Filter { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public TmAlertImportance Importance { get; set; } = default!;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public EventCallback FilterUpdated { get; set; } = default!;

    [Parameter]
    public string Title { get; set; } = string.Empty;

    private async Task ApplyImportanceFilter()
    {
        // The filter is changed in place before the callback runs, so the parent already sees the
        // new state. An unset FilterUpdated does nothing when invoked.
        Filter.ToggleAllowedToShow(Importance);
        await FilterUpdated.InvokeAsync();
    }
}
