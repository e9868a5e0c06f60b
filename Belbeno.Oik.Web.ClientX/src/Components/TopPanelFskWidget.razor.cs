/*
 * Shows a server status icon that blinks while the server is online and switches to an alert icon
 * while it is offline. The connection state starts from the server service and then follows
 * connection events. Blink events switch the online icon between its active and inactive form.
 * Both subscriptions are made in OnInitialized and removed in Dispose.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public partial class TopPanelFskWidget : IDisposable
{
    #region -- Properties --------------------------------------------------------------------------

    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    [Inject]
    private IServerService ServerService { get; set; } = null!;

    /// <summary>
    /// Offline takes priority over the blink phase: online with the phase on gives FskActiveSmall,
    /// online with it off gives FskInactiveSmall, and offline gives FskAlertSmall whatever the
    /// phase.
    /// </summary>
    private string Icon => _isServerOnline ? _isIconActive ? "FskActiveSmall" : "FskInactiveSmall" : "FskAlertSmall";

    private string Title => _isServerOnline ? L.TopPanel__FskWidget_ServerOnline : L.TopPanel__FskWidget_ServerOffline;

    #endregion

    #region -- Fields ------------------------------------------------------------------------------

    private bool _isServerOnline;
    private bool _isIconActive;

    #endregion

    #region -- Base Members ------------------------------------------------------------------------

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        _isServerOnline = ServerService.IsConnected;

        EventBus.Subscribe<ServerConnectionChangedEvent>(UpdateConnection);
        EventBus.Subscribe<BlinkEvent>(UpdateBlinkPhase);
    }

    #endregion

    private void UpdateConnection(ServerConnectionChangedEvent e)
    {
        _isServerOnline = e.IsConnected;
        StateHasChanged();
    }

    private void UpdateBlinkPhase(BlinkEvent e)
    {
        _isIconActive = e.IsBlinkPhaseOn;
        // The phase is stored even while offline, but a redraw happens only when online because
        // the offline icon ignores the phase; after a reconnect the stored phase is used at once.
        if (_isServerOnline)
        {
            StateHasChanged();
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        EventBus.Unsubscribe<ServerConnectionChangedEvent>(UpdateConnection);
        EventBus.Unsubscribe<BlinkEvent>(UpdateBlinkPhase);
    }
}
