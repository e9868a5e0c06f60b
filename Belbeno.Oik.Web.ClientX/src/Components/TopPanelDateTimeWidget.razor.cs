/*
 * Shows the server clock. Every 10 seconds it asks the API for the server time. Between requests
 * it moves the last known value forward by one second on each clock event from the event bus.
 * OnInitialized subscribes to clock events and starts the fetch loop. Dispose unsubscribes and
 * disposes the timer, and WaitForNextTickAsync then returns false, which ends the loop.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public partial class TopPanelDateTimeWidget : IDisposable
{
    #region -- Fields ------------------------------------------------------------------------------

    private PeriodicTimer? _fetchTimer;
    /// <summary>
    /// Null until the first successful fetch, and ClockTick does nothing while it is null.
    /// </summary>
    private DateTime? _serverTime;

    #endregion

    #region -- Properties --------------------------------------------------------------------------

    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    [Inject]
    private IOikHttpApi Api { get; set; } = null!;

    #endregion

    #region -- Base Members ------------------------------------------------------------------------

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        EventBus.Subscribe<ClockEvent>(ClockTick);

        RunFetchTimer();
    }

    #endregion

    private async void RunFetchTimer()
    {
        _fetchTimer = new PeriodicTimer(TimeSpan.FromSeconds(10));
        // The first request is made only after the first 10-second tick, so the time stays null
        // for at least that long.
        while (await _fetchTimer.WaitForNextTickAsync())
        {
            await FetchData();
        }
    }

    private async Task FetchData()
    {
        try
        {
            // If the request fails, the previous value is kept and clock ticks keep moving it
            // forward.
            _serverTime = await Api.GetServerTime();
        }
        catch
        {
            // request error, nothing to do
        }
        
        StateHasChanged();
    }

    private void ClockTick(ClockEvent _)
    {
        if (_serverTime is not null)
        {
            // For example, 12:00:05 becomes 12:00:06 on the next tick, and the next successful
            // fetch replaces any drift.
            _serverTime = _serverTime.Value.AddSeconds(1);
            StateHasChanged();
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        EventBus.Unsubscribe<ClockEvent>(ClockTick);

        _fetchTimer?.Dispose();
    }
}
