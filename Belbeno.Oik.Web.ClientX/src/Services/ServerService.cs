/*
 * Tracks whether the server is reachable and publishes a ServerConnectionChangedEvent on each
 * change. Start subscribes to problem and reconnect events and launches a 30-second check that
 * calls GetServerTime, where a failure marks the connection lost. Losing the connection starts a
 * 2-second reconnect poll using the same call, and regaining it disposes that poll's timer.
 * Dispose unsubscribes and disposes both timers.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

public class ServerService(
    IEventBus eventBus,
    IOikHttpApi api)
    : IServerService, IDisposable
{
    private readonly IEventBus _eventBus = eventBus;
    private readonly IOikHttpApi _api = api;

    private PeriodicTimer? _checkupTimer;
    private PeriodicTimer? _reconnectTimer;
    /// <summary>
    /// Starts true, so the first failed check publishes a change to false and starts reconnecting,
    /// while a first success publishes nothing.
    /// </summary>
    private bool _isConnected = true;

    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            // Assigning the current value returns here, so each 30-second success while connected
            // publishes nothing and starts no timer.
            if (_isConnected == value)
            {
                return;
            }

            _isConnected = value;
            _eventBus.Publish(new ServerConnectionChangedEvent(_isConnected));

            if (_isConnected)
            {
                // A disposed PeriodicTimer makes WaitForNextTickAsync return false, ending the
                // reconnect loop.
                _reconnectTimer?.Dispose();
            }
            else
            {
                RunReconnectTimer();
            }
        }
    }

    public void Start()
    {
        _eventBus.Subscribe<ServerProblemEvent>(UpdateWithProblem);
        _eventBus.Subscribe<ServerReconnectEvent>(UpdateWithReconnect);

        RunCheckupTimer();
    }

    private async void RunCheckupTimer()
    {
        // The first check runs 30 seconds after Start, not immediately.
        _checkupTimer = new (TimeSpan.FromSeconds(30));

        while (await _checkupTimer.WaitForNextTickAsync())
        {
            try
            {
                await _api.GetServerTime();
                IsConnected = true;
            }
            catch
            {
                IsConnected = false;
            }
        }
    }

    private async void RunReconnectTimer()
    {
        if (IsConnected)
        {
            return;
        }

        // Held in a local so this loop keeps waiting on its own instance even if _reconnectTimer
        // is later reassigned.
        var reconnectTimer = new PeriodicTimer(TimeSpan.FromSeconds(2));
        _reconnectTimer = reconnectTimer;

        while (await reconnectTimer.WaitForNextTickAsync())
        {
            try
            {
                await _api.GetServerTime();
                IsConnected = true;
            }
            catch
            {
                // Assigning false while already disconnected returns early in the setter, so no
                // second reconnect loop starts.
                IsConnected = false;
            }
        }
    }

    private void UpdateWithProblem(ServerProblemEvent e)
    {
        IsConnected = false;
    }

    private void UpdateWithReconnect(ServerReconnectEvent e)
    {
        IsConnected = true;
    }

    public void Dispose()
    {
        _eventBus.Unsubscribe<ServerProblemEvent>(UpdateWithProblem);
        _eventBus.Unsubscribe<ServerReconnectEvent>(UpdateWithReconnect);

        // Disposing the timers ends both polling loops.
        _checkupTimer?.Dispose();
        _reconnectTimer?.Dispose();
    }
}
