/*
 * Shows server threads in a Telerik grid, reloads them on each Refresh and keeps the grid layout
 * in the user's context. OnInitialized turns on refreshes and takes the shared ThreadsListContext.
 * After the first render, any saved grid state is applied again. Every grid state change is
 * written back to the context and saved.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class ThreadsList
{
    [Inject]
    public required IUserContext UserContext { get; set; }

    private List<TmServerThread>? _threads = null;
    private TelerikGrid<TmServerThread>? _grid;
    private ThreadsListContext? _context;

    protected override void OnInitialized()
    {
        EnableRefreshes = true;
        _context = UserContext.ThreadsListContext;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The grid reference exists only after rendering, so the saved state is restored here, and
        // only on the first render.
        if (firstRender && _context!.GridState is not null && _grid is not null)
            await _grid!.SetStateAsync(_context.GridState);
    }

    protected override async Task Refresh()
    {
        // A zero CfId handle means there is nothing to query, so the list is cleared.
        if (OikConn.CfsApi.CfId == IntPtr.Zero)
        {
            _threads = null;
            return;
        }

        // Any exception while fetching clears the list instead of keeping the previous rows.
        try
        {
            IReadOnlyCollection<TmServerThread> threads = await OikConn.CfsApi.GetTmServersThreads();
            _threads = threads.ToList();
        }
        catch
        {
            _threads = null;
        }
    }

    private async Task OnGridStateChanged()
    {
        if (_grid is not null)
        {
            // The state goes into the shared context before SaveContext, so the saved copy matches
            // the current grid.
            _context!.GridState = _grid!.GetState();
            await UserContext.SaveContext();
        }
    }
}
