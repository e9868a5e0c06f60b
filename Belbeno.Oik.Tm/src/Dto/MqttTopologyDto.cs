/*
 * Message types for the topology service. A change notification maps equipment ids to their
 * topology status. Requests derive from the empty MqttRpcRequestDto and responses from the empty
 * MqttRpcResponseDto. The request and response pairs cover statuses for a list of equipment,
 * terminal statuses of one piece of equipment, and traces of a given type starting from one piece
 * of equipment. Voltage and ground source responses list equipment, each with a count of affected
 * equipment and a portable-source flag.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>Запрос к службе топологии (RPC); ответ приходит на MqttMessage.ResponseTopic.</summary>
    public class MqttRpcRequestDto
    {
    }

    public class MqttRpcResponseDto
    {
    }

    /// <summary>Изменившиеся состояния элементов: идентификатор оборудования - состояние.</summary>
    public class MqttTopologyChangeSomeDto
    {
        /// <summary>
        /// Items starts as an empty dictionary, so a message with no changes can still be
        /// enumerated without a null check.
        /// </summary>
        public Dictionary<Guid, CimTopologyStatus> Items { get; set; } = new();
    }

    public class MqttTopologyEquipmentStatusRequestDto : MqttRpcRequestDto
    {
        public List<Guid> EquipmentIds { get; set; } = new();
    }

    /// <summary>Состояния в порядке EquipmentIds запроса.</summary>
    public class MqttTopologyEquipmentStatusResponseDto : MqttRpcResponseDto
    {
        public List<CimTopologyStatus> Statuses { get; set; } = new();
    }

    public class MqttTopologyEquipmentTerminalsStatusRequestDto : MqttRpcRequestDto
    {
        public Guid EquipmentId { get; set; }
    }

    /// <summary>Состояния полюсов оборудования.</summary>
    public class MqttTopologyEquipmentTerminalsStatusResponseDto : MqttRpcResponseDto
    {
        public List<CimTopologyStatus> Statuses { get; set; } = new();
    }

    public class MqttTopologyTraceRequestDto : MqttRpcRequestDto
    {
        public Guid EquipmentId { get; set; }
        public TmTopologyTraceType Type { get; set; }
    }

    public class MqttTopologyTraceResponseDto : MqttRpcResponseDto
    {
        public List<MqttTopologyTraceDto> Traces { get; set; }
    }

    /// <summary>Один маршрут: оборудование от запрошенного элемента до источника.</summary>
    public class MqttTopologyTraceDto
    {
        public List<Guid> EquipmentIds { get; set; } = new();
    }

    public class MqttTopologySourceDto
    {
        public Guid EquipmentId { get; set; }
        public int AffectedEquipmentCount { get; set; }
        public bool IsSourcePortable { get; set; }
    }

    public class MqttTopologyVoltageSourcesResponseDto : MqttRpcResponseDto
    {
        public List<MqttTopologySourceDto> Sources { get; set; } = new();
    }

    public class MqttTopologyGroundSourcesResponseDto : MqttRpcResponseDto
    {
        public List<MqttTopologySourceDto> Sources { get; set; } = new();
    }
}
