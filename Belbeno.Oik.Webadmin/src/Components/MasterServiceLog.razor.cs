/*
 * Loads the server log records into a grid and remembers the grid's layout for each user. On init
 * it takes the saved context from the user context and fetches records with the filter values.
 * After the first render it reapplies any saved grid state, and each grid state change is written
 * back to that context and saved.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components
{
  public partial class MasterServiceLog : OikPage
  {
    [Inject]
    public IUserContext UserContext { get; set; }

    [Inject]
    private IStringLocalizer<MasterServiceLog> i_L10n { get; set; }

    private IReadOnlyCollection<TmServerLogRecord> _mainLog;
    private MasterServiceLogContext _context;
    private TelerikGrid<TmServerLogRecord> _grid;

    /// <summary>
    /// Starts with a cap of 200 records and no start or end time, both passed as null.
    /// </summary>
    private readonly LogFilterData _filterData = new()
    {
      MaxRecords = 200,
      StartTime = null,
      EndTime = null
    };

    private async Task GetLog()
    {
      // Cleared before the request, so the previous result is not kept while the call is pending.
      _mainLog = null;
      // Any failure leaves the log empty and shows an error, so the loader stops and the grid gets no data.
      try
      {
        _mainLog = await OikConn.CfsApi.GetTmServersLog(_filterData.MaxRecords, _filterData.StartTime, _filterData.EndTime);
      }
      catch
      {
        _mainLog = Array.Empty<TmServerLogRecord>();
        PopupService.ShowToastError(L.Dialog__Error_LoadFailed);
      }
    }

    protected override async Task OnInitializedAsync()
    {
      _context = UserContext.MasterServiceLogContext;
      await GetLog();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      // Only on first render: the grid reference exists only after rendering, and with no saved
      // state the grid keeps its defaults.
      if (firstRender && _context.GridState != null && _grid != null)
        await _grid.SetStateAsync(UserContext.MasterServiceLogContext.GridState);
    }

    private async Task OnGridStateChanged()
    {
      // A state change before the grid reference is set is ignored, so nothing is saved.
      if (_grid != null)
      {
        _context.GridState = _grid.GetState();
        await UserContext.SaveContext();
      }
    }
  }
}
