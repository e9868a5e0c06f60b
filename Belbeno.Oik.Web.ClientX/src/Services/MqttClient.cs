/*
 * Relays server notifications from a SignalR hub onto the in-app event bus. Start builds and opens
 * the hub connection, and maps each MqttKnownTopic it receives to an event that carries no data.
 * Subscribers therefore learn only that something changed and must reload it themselves, and
 * topics not listed are dropped. DisposeAsync closes the connection if Start created one.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

public class MqttClient(IEventBus eventBus, NavigationManager navigation, ITokenService tokenService, SecurityConfig securityConfig)
    : IMqttClient, IAsyncDisposable
{
    private HubConnection? _mqttHub;

    public async Task Start()
    {
        _mqttHub = new HubConnectionBuilder()
            .WithUrl(navigation.ToAbsoluteUri(HubDefs.MqttHubRoute), options =>
            {
                if (!securityConfig.AllowAnonymous)
                {
                    // SignalR asks this provider on every connect and reconnect, so a token
                    // renewed in the token service is used after a reconnect.
                    options.AccessTokenProvider = async () => await tokenService.GetToken();
                }
            })
            .WithAutomaticReconnect()
            .Build();

        // The handler is registered before StartAsync, so no message that arrives right after
        // connecting is missed.
        _mqttHub.On<MqttKnownTopic>(HubDefs.MqttHubMethod, topic =>
        {
            switch (topic)
            {
                case MqttKnownTopic.TopologyChangeAll:
                case MqttKnownTopic.TopologyChangeSome:
                    eventBus.Publish<TopologyChangedEvent>(new TopologyChangedEvent());
                    break;
                case MqttKnownTopic.PlacardAdd:
                case MqttKnownTopic.PlacardEdit:
                case MqttKnownTopic.PlacardRemove:
                case MqttKnownTopic.PortableGroundPermit:
                case MqttKnownTopic.PortableGroundForbid:
                    eventBus.Publish<PlacardsChangedEvent>(new PlacardsChangedEvent());
                    break;

                case MqttKnownTopic.TmAlertAdd:
                case MqttKnownTopic.TmAlertRemove:
                case MqttKnownTopic.TmAlertChange:
                case MqttKnownTopic.TmTagBlockEventsTemporarily:
                case MqttKnownTopic.TmTagUnblockEvents:
                    eventBus.Publish<AlertsChangedEvent>(new AlertsChangedEvent());
                    break;

                case MqttKnownTopic.ServerProblem:
                    eventBus.Publish(new ServerProblemEvent());
                    break;

                case MqttKnownTopic.ServerReconnect:
                    eventBus.Publish(new ServerReconnectEvent());
                    break;

                default:
                    break;
            }
        });

        // Throws if the first connection fails, because automatic reconnect only covers
        // connections lost after this call succeeds.
        await _mqttHub.StartAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Null when Start was never called.
        if (_mqttHub != null)
        {
            await _mqttHub.DisposeAsync();
        }
    }
}
