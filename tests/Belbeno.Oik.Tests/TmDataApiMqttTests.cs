/*
 * Tests MQTT over the data API. A message published from one user's connection must reach
 * another's subscription, and a published alert notice must be raised as TmAlertsChanged. An RPC
 * must be answered by a second native connection that listens on the request topic and replies on
 * the response topic.
 */
using Xunit;
using System.Collections.Concurrent;
using System.Text;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;

namespace Belbeno.Oik.Tests;

[Collection("TmServer")]
public class TmDataApiMqttTests(TmServerFixture server)
{
    [Fact]
    public async Task Message_PublishedByOneClient_ReachesTheSubscribedOther()
    {
        var subscriber = TmDataApiValuesTests.Api("viewer", "v");
        var publisher = TmDataApiValuesTests.Api("operator", "op");
        // BlockingCollection lets the test wait, with a timeout, for items the callback adds.
        var received = new BlockingCollection<MqttMessage>();
        subscriber.MqttMessageReceived += (_, m) => received.Add(m);

        await subscriber.MqttSubscribe(MqttKnownTopic.PlacardAdded);
        await publisher.MqttPublish(MqttKnownTopic.PlacardAdded, "{\"Id\":1}");
        // Up to 5 s for delivery; the subscription id carries the topic.
        Assert.True(received.TryTake(out var message, 5000));
        Assert.Equal(MqttKnownTopic.PlacardAdded, (MqttKnownTopic)message.SubscriptionId);
        Assert.Equal("{\"Id\":1}", Encoding.UTF8.GetString(message.Payload));

        await subscriber.MqttUnsubscribe(MqttKnownTopic.PlacardAdded);
        await publisher.MqttPublish(MqttKnownTopic.PlacardAdded, "{\"Id\":2}");
        // After unsubscribing, nothing may arrive within 500 ms.
        Assert.False(received.TryTake(out _, 500));
    }

    [Fact]
    public async Task AlertNotice_OfTheServer_ReachesTheAlertHandlers()
    {
        var api = TmDataApiValuesTests.Api("viewer", "v");
        var changes = new BlockingCollection<TmAlertEventArgs>();
        api.TmAlertsChanged += (_, e) => changes.Add(e);

        // The notice's Importance of 3 is expected back as Imp3 with the Raise reason.
        await TmDataApiValuesTests.Api("operator", "op").MqttPublish(MqttKnownTopic.TmAlertAdd, "{\"Importance\":3}");

        Assert.True(changes.TryTake(out var change, 5000));
        Assert.Equal(TmAlertEventReason.Raise, change.Reason);
        Assert.Equal(TmEventImportances.Imp3, change.Importance);
    }

    [Fact]
    public async Task Rpc_IsAnsweredOnItsResponseTopic_OrTimesOut()
    {
        var api = TmDataApiValuesTests.Api("operator", "op");
        int service = 0;
        // The reply handler ignores datagrams that do not begin with the two given bytes; others
        // are parsed and their payload is sent back, prefixed with re:, on the request's response
        // topic. It reads service when called, after ConnectExplicit has set it.
        TmNativeCallback callback = (size, buf, _) =>
        {
            var span = TmNativeUtil.IntPtrToByteSpan(buf, size);
            if (span is not [112, 111, ..]) return;
            var request = Tms.ParseMqttDatagram(span);
            Tms.MqttPublish(service, request.ResponseTopic, Encoding.UTF8.GetBytes("re:" + Encoding.UTF8.GetString(request.Payload)));
        };
        Tms.SetUserCredentials("", "");
        service = Tms.ConnectExplicit(".", "TMS", "Topology", callback, nint.Zero);
        // Only ITopoTraceRequest is subscribed, which leaves the voltage-sources topic unanswered
        // for the timeout case below.
        Tms.MqttSubscribe(service, MqttKnownTopic.ITopoTraceRequest);

        var answer = await api.MqttInvokeRpc(MqttKnownTopic.ITopoTraceRequest, "{}"u8.ToArray(), 5);
        Assert.Equal("re:{}", Encoding.UTF8.GetString(answer));

        // No handler answers this topic, so the call ends in TaskCanceledException.
        await Assert.ThrowsAnyAsync<TaskCanceledException>(() => api.MqttInvokeRpc(MqttKnownTopic.ITopoGetVoltageSources, "{}"u8.ToArray(), 1));
        Tms.Disconnect(service);
        // Keeps the delegate reachable until after Disconnect, so it is not collected while native
        // code may still call it.
        GC.KeepAlive(callback);
    }
}
