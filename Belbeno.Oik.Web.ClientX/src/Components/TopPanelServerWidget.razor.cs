/*
 * Shows the server host name and whether the server is connected. The connection flag starts from
 * the server service. At startup and on every connection event the component asks the API for the
 * server. That reply carries the connection flag and host together and replaces both fields.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// Виджет с названием сервера на верхней панели.
/// </summary>
[Authorize]
public partial class TopPanelServerWidget : IDisposable
{
    #region -- Fields ------------------------------------------------------------------------------

    private bool _isServerConnected;
    /// <summary>
    /// Empty until the first API reply arrives.
    /// </summary>
    private string _host = string.Empty;

    #endregion

    #region -- Properties --------------------------------------------------------------------------

    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    [Inject]
    private IServerService ServerService { get; set; } = null!;

    [Inject]
    private IOikHttpApi Api { get; set; } = null!;

    #endregion

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        _isServerConnected = ServerService.IsConnected;

        EventBus.Subscribe<ServerConnectionChangedEvent>(Update);

        // The ServerService flag is shown until this request completes.
        Update();
    }

    private void Update(ServerConnectionChangedEvent e)
    {
        // The event's flag is shown at once, and the API reply then overwrites it when it arrives.
        _isServerConnected = e.IsConnected;
        StateHasChanged();

        Update();
    }

    private async void Update()
    {
        (_isServerConnected, _host) = await Api.GetServer();

        StateHasChanged();
    }
    
    /// <inheritdoc />
    public void Dispose()
    {
        EventBus.Unsubscribe<ServerConnectionChangedEvent>(Update);
    }
}
