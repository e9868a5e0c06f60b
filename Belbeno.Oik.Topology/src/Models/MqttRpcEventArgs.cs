/*
 * Wraps an MQTT RPC request together with the topic its reply should go to, for the request events
 * of IMqService.
 */
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Topology.Models;

public class MqttRpcEventArgs : EventArgs
{
    /// <summary>
    /// Handlers pass this topic to the matching Publish…Response method of IMqService.
    /// </summary>
    public string ResponseTopic { get; }
    public MqttRpcRequestDto RequestDto { get; }
    public MqttRpcEventArgs(string responseTopic, MqttRpcRequestDto requestDto)
    {
        ResponseTopic = responseTopic;
        RequestDto = requestDto;
    }
}
