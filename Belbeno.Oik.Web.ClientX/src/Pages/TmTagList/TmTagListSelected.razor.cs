/*
 * Shows the tags of one selected tag list and opens chart, events archive or report views for all
 * of them at once. OnParametersSetAsync loads the statuses, analogs and accumulators whenever the
 * SelectedListId parameter changes. GetAllTmAddrs later reads those three lists to build the
 * addresses passed to the navigation service.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTagList;

[Authorize]
public partial class TmTagListSelected : OikComponent
{
    [Parameter]
    [EditorRequired]
    public Guid? SelectedListId { get; set; }

    [Inject]
    private Interfaces.IOikHttpApi Api { get; set; }

    [Inject]
    private Interfaces.IInfrastructure Infrastructure { get; set; }

    [Inject]
    private Interfaces.INavService NavService { get; set; }

    /// <summary>
    /// Holds the last id handled, so a parent re-render with the same id does not trigger another
    /// request.
    /// </summary>
    private Guid? _previousSelectedListId;
    private List<TmStatus>? _statuses;
    private List<TmAnalog>? _analogs;
    private List<TmAccum>? _accums;

    protected override async Task OnParametersSetAsync( )
    {
        if( _previousSelectedListId == SelectedListId )
        {
            return;
        }

        // Cleared first so the previous list's tags are neither shown nor navigated to while the
        // new list loads or after its load fails.
        _statuses = null;
        _analogs = null;
        _accums = null;

        // Recorded before the request, so a failed load is not retried for the same id until the
        // parameter changes.
        _previousSelectedListId = SelectedListId;

        if( SelectedListId == null )
        {
            return;
        }

        try
        {
            ( _, var statuses, var analogs, var accums ) = await Api.GetTmTagList( SelectedListId.Value );

            _statuses = statuses;
            _analogs = analogs;
            _accums = accums;

            // Reached only after a successful load, so the shared context never points at a list
            // whose tags failed to arrive.
            SaveContext();
        }
        catch( Exception )
        {
            ShowToastError( Resources.Localization.L.Query_Error );
        }
    }


    private void SaveContext( )
    {
        Infrastructure.TmTagListsContext = new Models.TmTagListsContext
        {
            SelectedId = SelectedListId
        };
    }

    private void OpenChartAll( )
    {
        NavService.OpenChart( GetAllTmAddrs( ) );
    }

    private void OpenEventsArchiveAll( )
    {
        NavService.OpenEventsArchive( GetAllTmAddrs( ) );
    }

    private async Task OpenReportAll( )
    {
        await NavService.OpenReport( GetAllTmAddrs( ) );
    }

    /// <summary>
    /// Concatenates statuses, then analogs, then accumulators, skipping any list that is still
    /// null; before any load succeeds it returns an empty list.
    /// </summary>
    private List<TmAddr> GetAllTmAddrs( )
    {
        var allAddrs = new List<TmAddr>( );

        if( _statuses != null )
        {
            allAddrs.AddRange( _statuses.Select( s => s.TmAddr ) );
        }

        if( _analogs != null )
        {
            allAddrs.AddRange( _analogs.Select( s => s.TmAddr ) );
        }

        if( _accums != null )
        {
            allAddrs.AddRange( _accums.Select( s => s.TmAddr ) );
        }

        return allAddrs;
    }
}
