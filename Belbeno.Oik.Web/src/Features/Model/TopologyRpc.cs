using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Models;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Model;

/// <summary>
/// A request to the topology service over the TM server's MQTT (as the desktop client makes it);
/// no answer within 5 seconds is a 502.
/// </summary>
public static class TopologyRpc
{
    public static async Task<T> Invoke<T>(IOikDataApi api, MqttKnownTopic topic, MqttRpcRequestDto request)
        where T : MqttRpcResponseDto
    {
        try
        {
            var response = await api.MqttInvokeRpc(topic, JsonConvert.SerializeObject(request).CompressWhenEfficient(), 5);
            return JsonConvert.DeserializeObject<T>(response.GetRawOrDecompressedString());
        }
        catch (TaskCanceledException)
        {
            throw new ServerNotConnectedException("Нет ответа от сервера топологии");
        }
    }
}
