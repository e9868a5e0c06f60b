using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The hub relays the TM server's MQTT notices to the signed-in browser.
/// </summary>
[Collection("TmServer")]
public class WebApiHubTests : IClassFixture<WebApiHost>
{
    private readonly TmServerFixture _server;
    private readonly WebApiHost _host;

    public WebApiHubTests(TmServerFixture server, WebApiHost host)
    {
        _server = server;
        _host = host;
    }

    [Fact]
    public async Task PlacardAddedOnTheServer_ReachesTheBrowser()
    {
        var login = await _host.Login("operator", "op");
        var token = JObject.Parse(await login.Content.ReadAsStringAsync())["token"]!.ToString();
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline inside
        // the hub's message callback when TrySetResult completes the task.
        var received = new TaskCompletionSource<MqttKnownTopic>(TaskCreationOptions.RunContinuationsAsynchronously);
        await using var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(_host.Server.BaseAddress, HubDefs.MqttHubRoute), o =>
            {
                // There is no real socket, so every hub request goes through the test server's
                // in-memory handler, and long polling keeps the transport to plain HTTP requests
                // that this handler can carry.
                o.HttpMessageHandlerFactory = _ => _host.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
                o.AccessTokenProvider = () => Task.FromResult(token);
            })
            .Build();
        hub.On<MqttKnownTopic>(HubDefs.MqttHubMethod, topic => received.TrySetResult(topic));
        await hub.StartAsync();

        var cid = _server.Connect("operator", "op");
        // The notice is published as the TM interfaces' topic, but the hub delivers the web
        // models' topic, so the assertion also checks the mapping between the two enums.
        Tms.MqttPublish(cid, Tm.Interfaces.MqttKnownTopic.PlacardAdd, "{}");
        // WaitAsync bounds the wait, so a notice that is never relayed fails the test with a
        // TimeoutException after 10 seconds instead of hanging it.
        var topic = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Tms.Disconnect(cid);

        Assert.Equal(MqttKnownTopic.PlacardAdd, topic);
    }
}
