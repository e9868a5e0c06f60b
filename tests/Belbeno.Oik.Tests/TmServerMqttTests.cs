using Xunit;
using System.Collections.Concurrent;
using System.Text;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;

namespace Belbeno.Oik.Tests;

[Collection("TmServer")]
public class TmServerMqttTests(TmServerFixture server)
{
    private readonly BlockingCollection<MqttMessage> _received = new();

    /// <summary>
    /// The callback as the services write it: "po" datagrams are MQTT messages.
    /// </summary>
    private void OnCallback(int size, nint buf, nint param)
    {
        var span = TmNativeUtil.IntPtrToByteSpan(buf, size);
        if (span is [112, 111, ..])
            _received.Add(Tms.ParseMqttDatagram(span));
    }

    [Fact]
    public void Connect_GivesALinkWithReconnectCount()
    {
        var cid = server.Connect("operator", "op");
        Assert.True(Tms.IsConnected(cid));
        Assert.Equal(1u, Tms.GetReconnectCount(cid));
        Assert.NotNull(Tms.GetSystemTime(cid));
        Tms.Disconnect(cid);
        Assert.Equal(0u, Tms.GetReconnectCount(cid));
    }

    [Fact]
    public void Connect_WithWrongPassword_HasNoLinkAndSaysWhy()
    {
        var cid = server.Connect("operator", "wrong");
        Assert.False(Tms.IsConnected(cid));
        Assert.Equal(0u, Tms.GetReconnectCount(cid));
        Assert.NotEmpty(Tms.GetConnectionErrorText(cid));
        Tms.Disconnect(cid);
    }

    [Fact]
    public void MqttMessage_PublishedOnOneConnection_ReachesSubscriberOnAnother()
    {
        TmNativeCallback callback = OnCallback;
        Tms.SetUserCredentials("", "");
        var subscriber = Tms.ConnectExplicit(".", "TMS", "Logger", callback, nint.Zero, 1, [1], [1], true);
        var publisher = server.Connect("operator", "op");

        Tms.MqttSubscribe(subscriber, MqttKnownTopic.LogItem);
        Tms.MqttPublish(publisher, MqttKnownTopic.LogItem, "{\"Text\":\"вход\"}");

        Assert.True(_received.TryTake(out var message, 5000));
        Assert.Equal(MqttKnownTopic.LogItem, (MqttKnownTopic)message.SubscriptionId);
        Assert.Equal(1u, message.UserId);
        Assert.Equal("{\"Text\":\"вход\"}", Encoding.UTF8.GetString(message.Payload));
        Assert.Equal("operator", Tms.GetUserName(subscriber, (int)message.UserId));
        Tms.Disconnect(subscriber);
        Tms.Disconnect(publisher);
    }

    [Fact]
    public void RpcRequest_IsAnsweredOnItsResponseTopic()
    {
        var answers = new BlockingCollection<MqttMessage>();
        TmNativeCallback requesterCallback = (size, buf, _) =>
        {
            var span = TmNativeUtil.IntPtrToByteSpan(buf, size);
            if (span is [112, 111, ..]) answers.Add(Tms.ParseMqttDatagram(span));
        };
        TmNativeCallback serviceCallback = OnCallback;
        Tms.SetUserCredentials("", "");
        var service = Tms.ConnectExplicit(".", "TMS", "Topology", serviceCallback, nint.Zero);
        var requester = Tms.ConnectExplicit(".", "TMS", "Client", requesterCallback, nint.Zero);
        const string responseTopic = "oik/rpc/response/42";
        Tms.MqttSubscribe(service, MqttKnownTopic.ITopoTraceRequest);
        Tms.MqttSubscribe(requester, responseTopic, 4242);

        Tms.MqttPublish(requester, MqttKnownTopic.ITopoTraceRequest.GetTopicName(), "{}"u8.ToArray(), responseTopic);
        Assert.True(_received.TryTake(out var request, 5000));
        Assert.Equal(responseTopic, request.ResponseTopic);
        Tms.MqttPublish(service, request.ResponseTopic, "{\"Traces\":[]}"u8.ToArray());

        Assert.True(answers.TryTake(out var answer, 5000));
        Assert.Equal(4242u, answer.SubscriptionId);
        Assert.Equal("{\"Traces\":[]}", Encoding.UTF8.GetString(answer.Payload));
        Tms.Disconnect(service);
        Tms.Disconnect(requester);
    }
}
