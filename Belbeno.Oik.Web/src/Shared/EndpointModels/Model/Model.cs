/*
 * Contracts for the network model endpoints: names by CIM ids, topology statuses, the terminal
 * statuses of one object, equipment info and topology traces. Every endpoint here requires the Tm
 * permission. Requests for several objects send their ids as one string. The response items carry
 * no id of their own, so the caller pairs each item with its requested id by position.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Model;

// Lists answer in the order of the requested ids.

public class ModelInfoData : EndpointData<ModelInfoRequest, ModelInfoResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/model/info";
}

public class ModelInfoRequest : EndpointRequest
{
    /// <summary>Comma-joined CIM ids.</summary>
    [JsonPropertyName("ids")] public string Ids { get; set; } = string.Empty;
}

public class ModelInfoResponse : EndpointResponse
{
    /// <summary>
    /// Each Dto holds only a name, so the first item belongs to the first id in Ids, the second to
    /// the second, and so on.
    /// </summary>
    [JsonPropertyName("i")] public List<Dto> Info { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    }
}

public class ModelTopologyData : EndpointData<ModelTopologyRequest, ModelTopologyResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/model/topology";
}

public class ModelTopologyRequest : EndpointRequest
{
    /// <summary>
    /// The wire name is tobs, not ids, even though the property is named Ids.
    /// </summary>
    [JsonPropertyName("tobs")] public string Ids { get; set; } = string.Empty;
}

public class ModelTopologyResponse : EndpointResponse
{
    /// <summary>
    /// The statuses are bare ints with no id, and they are matched to the requested ids by
    /// position.
    /// </summary>
    [JsonPropertyName("topo")] public List<int> TopologyStatuses { get; set; } = new();
}

public class ModelTopologyTerminalsStatusData : EndpointData<ModelTopologyTerminalsStatusRequest, ModelTopologyTerminalsStatusResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/model/terminals-status";
}

public class ModelTopologyTerminalsStatusRequest : EndpointRequest
{
    /// <summary>
    /// This request takes a single Guid, unlike the string of ids that the info and topology
    /// requests send.
    /// </summary>
    [JsonPropertyName("id")] public Guid Id { get; set; }
}

public class ModelTopologyTerminalsStatusResponse : EndpointResponse
{
    [JsonPropertyName("st")] public List<int> Statuses { get; set; } = new();
}

public class ModelEquipmentInfoData : EndpointData<ModelEquipmentInfoRequest, ModelEquipmentInfoResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/model/equipment-info";
}

public class ModelEquipmentInfoRequest : EndpointRequest
{
    [JsonPropertyName("ids")] public string Ids { get; set; } = string.Empty;
}

public class ModelEquipmentInfoResponse : EndpointResponse
{
    [JsonPropertyName("i")] public List<Dto> Info { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("typ")] public int TobType { get; set; }
        /// <summary>
        /// tma and tmn have no initializer, so unlike Name they can be null.
        /// </summary>
        [JsonPropertyName("tma")] public string TmStatusAddr { get; set; }
        [JsonPropertyName("tmn")] public string TmStatusName { get; set; }
    }
}

public class ModelTopologyTraceData : EndpointData<ModelTopologyTraceRequest, ModelTopologyTraceResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/model/topology-trace";
}

public class ModelTopologyTraceRequest : EndpointRequest
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
    /// <summary>The client's TmTopologyTraceType number.</summary>
    [JsonPropertyName("tt")] public int TraceType { get; set; }
}

/// <summary>The traces found from the object: each a list of equipment ids.</summary>
public class ModelTopologyTraceResponse : EndpointResponse
{
    [JsonPropertyName("tr")] public List<Dto> Traces { get; set; } = new();

    public class Dto
    {
        /// <summary>
        /// Each trace is a list of Guids only, in the order the server gives them.
        /// </summary>
        [JsonPropertyName("eq")] public List<Guid> EquipmentIds { get; set; } = new();
    }
}
