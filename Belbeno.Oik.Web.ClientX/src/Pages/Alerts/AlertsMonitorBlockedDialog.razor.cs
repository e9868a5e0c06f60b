/*
 * Lists tags whose events are blocked, fetched through the HTTP API, and lets the user unblock
 * them one tag at a time. The list loads when the component initializes and is reloaded after each
 * successful unblock.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Alerts;

[Authorize]
public partial class AlertsMonitorBlockedDialog : OikComponent
{
    #region Services

    [Inject]
    private IOikHttpApi Api { get; set; } = default!;

    [Inject]
    public IClipboardService Clipboard { get; set; } = default!;

    #endregion


    private List<TmTag> _tags = new();

    protected override async Task OnInitializedAsync()
    {
        await UpdateTags();
    }

    #region Data

    private async Task UpdateTags()
    {
        try
        {
            // On failure the previous list stays, which is empty on first load, and only a
            // query-error toast appears.
            _tags = await Api.GetTmTagsWithBlockedEvents();
        }
        catch
        {
            ShowToastError(L.Query_Error);
        }
    }

    private async Task UnblockEvents(TmTag? tag)
    {
        if (tag == null)
        {
            return;
        }

        try
        {
            await Api.UnblockTagEvents(tag);
            ShowToast(L.Command_Issued);
            // UpdateTags handles its own errors, so a failed refresh after a successful unblock
            // shows the query error, not the command error.
            await UpdateTags();
        }
        catch(Exception ex)
        {
            ShowToastError(string.Format(L.Command_Error, ex.Message));
        }
    }

    #endregion
}
