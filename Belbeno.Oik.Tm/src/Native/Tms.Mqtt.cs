using System.Buffers.Binary;
using System.Text;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Helpers;

public static partial class Tms
{
    /// <summary>
    /// Subscribes the connection to a known topic; its messages arrive on the callback as "po"
    /// datagrams with the topic's number as subscription id.
    /// </summary>
    public static bool MqttSubscribe(int cid, MqttKnownTopic topic)
        => MqttSubscribe(cid, topic.GetTopicName(), (uint)topic);

    public static bool MqttSubscribe(int cid, string topic, uint subscriptionId)
    {
        NativeImpl.Call(cid, "mqttsub", new JsonObject { ["topic"] = topic, ["sid"] = subscriptionId });
        return true;
    }

    public static bool MqttUnsubscribe(int cid, string topic)
    {
        NativeImpl.Call(cid, "mqttunsub", new JsonObject { ["topic"] = topic });
        return true;
    }

    public static bool MqttPublish(int cid, MqttKnownTopic topic, string payload)
        => MqttPublish(cid, topic.GetTopicName(), Encoding.UTF8.GetBytes(payload ?? string.Empty));

    /// <summary>
    /// Publishes a message on a topic; the server relays it to every connection subscribed to the topic.
    /// </summary>
    public static bool MqttPublish(int cid, string topic, byte[] payload, string responseTopic = "")
    {
        NativeImpl.Call(cid, "mqttpub", new JsonObject
        {
            ["topic"] = topic,
            ["payload"] = Convert.ToBase64String(payload ?? []),
            ["responseTopic"] = responseTopic ?? string.Empty,
        });
        return true;
    }

    /// <summary>
    /// Reads a "po" datagram: "po", uint32 subscription id, uint32 user id, uint16 + topic,
    /// uint16 + response topic, uint32 + payload (little-endian lengths, UTF-8 texts).
    /// </summary>
    public static MqttMessage ParseMqttDatagram(ReadOnlySpan<byte> datagram)
    {
        var subscriptionId = BinaryPrimitives.ReadUInt32LittleEndian(datagram[2..]);
        var userId = BinaryPrimitives.ReadUInt32LittleEndian(datagram[6..]);
        var topicLength = BinaryPrimitives.ReadUInt16LittleEndian(datagram[10..]);
        var offset = 12 + topicLength;
        var responseTopicLength = BinaryPrimitives.ReadUInt16LittleEndian(datagram[offset..]);
        var responseTopic = Encoding.UTF8.GetString(datagram.Slice(offset + 2, responseTopicLength));
        offset += 2 + responseTopicLength;
        var payloadLength = (int)BinaryPrimitives.ReadUInt32LittleEndian(datagram[offset..]);
        return new MqttMessage
        {
            SubscriptionId = subscriptionId,
            UserId = userId,
            ResponseTopic = responseTopic,
            Payload = datagram.Slice(offset + 4, payloadLength).ToArray(),
        };
    }
}
