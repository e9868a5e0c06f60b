/*
 * Connects the topology service to MQTT through TmWorker. On the first connection and on every
 * reconnect it subscribes to the request and notification topics. Each incoming message is
 * dispatched by its subscription id to one of the events; RPC requests are first deserialized and
 * wrapped with their response topic. Handlers attached to those events do the work and answer
 * through the Publish methods. Those methods serialize DTOs to JSON, compress them when
 * worthwhile, and send them to either a fixed change topic or the requester's response topic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Topology.Interfaces;
using Belbeno.Oik.Topology.Models;
using Belbeno.Oik.Topology.Workers;

namespace Belbeno.Oik.Topology.Services;

public class MqTmService : IMqService
{
    private readonly TmWorker _tmWorker;

    /// <summary>
    /// Every event starts with an empty delegate, so it can be raised without a null check when no
    /// handler is attached.
    /// </summary>
    public event EventHandler ModelChanged = delegate {  };
    
    public event EventHandler PlacardAddedOrRemoved = delegate {  };
    
    public event EventHandler PortableGroundPermittedOrForbidden = delegate {  };

    public event EventHandler<MqttRpcEventArgs> TraceRequested = delegate {  };
    
    public event EventHandler<MqttRpcEventArgs> EquipmentStatusRequested = delegate {  };
    
    public event EventHandler<MqttRpcEventArgs> EquipmentTerminalsStatusRequested = delegate {  };
    
    public event EventHandler<MqttRpcEventArgs> VoltageSourcesRequested = delegate {  };
    
    public event EventHandler<MqttRpcEventArgs> GroundSourcesRequested = delegate {  };
    

    public MqTmService(TmWorker tmWorker)
    {
        _tmWorker = tmWorker;
        // The same subscription routine runs for both the first connection and reconnects.
        _tmWorker.FirstConnectedToServer += (_, _) => SubscribeToTopics();
        _tmWorker.ReconnectedToServer += (_, _) => SubscribeToTopics();
        _tmWorker.MqttMessageReceived += (_, message) => HandleMqttMessage(message);
    }

    /// <summary>
    /// Because this is async void, the raising event returns before the subscriptions finish, and a
    /// failure cannot be awaited or caught by the raiser. The topics are subscribed one after
    /// another in this order.
    /// </summary>
    private async void SubscribeToTopics()
    {
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoPlacementRequest);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoPlacardAdded);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoPlacardRemoved);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoPortableGroundPermitted);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoPortableGroundForbidden);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoGetEquipmentStatusRequest);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoGetEquipmentTerminalsStatusRequest);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoTraceRequest);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoGetVoltageSources);
        await _tmWorker.SubscribeToMqttTopic(MqttKnownTopic.ITopoGetGroundSources);
    }

    private void HandleMqttMessage(MqttMessage message)
    {
        // The subscription id is read as the topic enum. Ids matching no case fall through, and
        // the message is dropped silently.
        var topicType = (MqttKnownTopic)message.SubscriptionId;
        switch (topicType)
        {
            case MqttKnownTopic.ITopoPlacementRequest:
                ModelChanged(this, EventArgs.Empty);
                break;
            case MqttKnownTopic.ITopoPlacardAdded:
            case MqttKnownTopic.ITopoPlacardRemoved:
                PlacardAddedOrRemoved(this, EventArgs.Empty);
                break;
            case MqttKnownTopic.ITopoPortableGroundPermitted:
            case MqttKnownTopic.ITopoPortableGroundForbidden:
                PortableGroundPermittedOrForbidden(this, EventArgs.Empty);
                break;
            case MqttKnownTopic.ITopoGetEquipmentStatusRequest:
                // If the payload fails to decompress or parse, no event is raised, so no response
                // is published for that request.
                if (TryDeserializeRequestPayload<MqttTopologyEquipmentStatusRequestDto>(
                        message.Payload, out var equipmentStatusRequestDto))
                {
                    EquipmentStatusRequested(this, new MqttRpcEventArgs(message.ResponseTopic, equipmentStatusRequestDto));
                }
                break;
            case MqttKnownTopic.ITopoGetEquipmentTerminalsStatusRequest:
                if (TryDeserializeRequestPayload<MqttTopologyEquipmentTerminalsStatusRequestDto>(
                        message.Payload, out var equipmentTerminalsStatusRequestDto))
                {
                    EquipmentTerminalsStatusRequested(this, new MqttRpcEventArgs(message.ResponseTopic, equipmentTerminalsStatusRequestDto));
                }
                break;
            case MqttKnownTopic.ITopoTraceRequest:
                if (TryDeserializeRequestPayload<MqttTopologyTraceRequestDto>(
                        message.Payload, out var traceRequestDto))
                {
                    TraceRequested(this, new MqttRpcEventArgs(message.ResponseTopic, traceRequestDto));
                }
                break;
            case MqttKnownTopic.ITopoGetVoltageSources:
                // Source-list requests carry no payload, so the request DTO passed on is null.
                VoltageSourcesRequested(this, new MqttRpcEventArgs(message.ResponseTopic, null));
                break;
            case MqttKnownTopic.ITopoGetGroundSources:
                GroundSourcesRequested(this, new MqttRpcEventArgs(message.ResponseTopic, null));
                break;
        }
    }

    public async Task PublishChangedTopologyAll()
    {
        // An empty payload on this topic means the whole topology changed, not a listed subset.
        await _tmWorker.PublishMqttMessage(MqttKnownTopic.ITopoChangedAll, Array.Empty<byte>());
    }

    public async Task PublishChangedTopologyElements(List<CimElement> changedElements)
    {
        // ToDictionary throws if two elements share an Id, so the list must hold distinct
        // elements. Each id maps to the element's current TopologyStatus.
        var dto = new MqttTopologyChangeSomeDto
        {
            Items = changedElements.ToDictionary(el => el.Id, el => el.TopologyStatus)
        };
        await _tmWorker.PublishMqttMessage(MqttKnownTopic.ITopoChangedSome, SerializePayload(dto));
    }

    public async Task PublishEquipmentStatusResponse(string responseTopic, List<CimTopologyStatus> statuses)
    {
        var dto = new MqttTopologyEquipmentStatusResponseDto
        {
            Statuses = statuses
        };
        // The reply goes to the topic the requester supplied, not a fixed one.
        await _tmWorker.PublishMqttMessage(responseTopic, SerializePayload(dto));
    }

    public async Task PublishEquipmentTerminalsStatusResponse(string responseTopic, List<CimTopologyStatus> statuses)
    {
        var dto = new MqttTopologyEquipmentTerminalsStatusResponseDto
        {
            Statuses = statuses
        };
        await _tmWorker.PublishMqttMessage(responseTopic, SerializePayload(dto));
    }

    public async Task PublishTraceResponse(string responseTopic, List<List<CimElement>>? trace)
    {
        var dto = new MqttTopologyTraceResponseDto
        {
            Traces = trace?.Select(source => new MqttTopologyTraceDto
            {
                EquipmentIds = source.Select(el => el.Id).ToList()
            }).ToList()
        };
        await _tmWorker.PublishMqttMessage(responseTopic, SerializePayload(dto));
    }

    public async Task PublishVoltageSourcesResponse(string responseTopic, List<MqttTopologySourceDto> sources)
    {
        var dto = new MqttTopologyVoltageSourcesResponseDto
        {
            Sources = sources
        };
        await _tmWorker.PublishMqttMessage(responseTopic, SerializePayload(dto));
    }

    public async Task PublishGroundSourcesResponse(string responseTopic, List<MqttTopologySourceDto> sources)
    {
        var dto = new MqttTopologyGroundSourcesResponseDto
        {
            Sources = sources
        };
        await _tmWorker.PublishMqttMessage(responseTopic, SerializePayload(dto));
    }

    private static byte[] SerializePayload(object dto)
    {
        string jsonResult = JsonSerializer.Serialize(dto);
        // Readers are expected to accept either form. TryDeserializeRequestPayload does this on
        // incoming requests through GetRawOrDecompressedString.
        return CompressUtil.CompressWhenEfficient(jsonResult);
    }

    private static bool TryDeserializeRequestPayload<T>(byte[] payload, out T? result)
        where T : MqttRpcRequestDto
    {
        // Any exception from decompression or JSON parsing is caught and logged with its message.
        // The method then returns false with result set to default.
        try
        {
            string decompressedJson = CompressUtil.GetRawOrDecompressedString(payload);
            result = JsonSerializer.Deserialize<T>(decompressedJson);
            return true;
        }
        catch (Exception e)
        {
            Tms.PrintError("Ошибка сообщения-запроса: " + e.Message);
            result = default;
            return false;
        }
    }
}
