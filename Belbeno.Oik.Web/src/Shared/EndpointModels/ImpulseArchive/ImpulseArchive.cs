/*
 * Contracts for reading one analog's retro archive in three ways: averaged, instant and slices.
 * All three endpoints require the Retro permission. They answer with the same
 * ImpulseArchiveResponse, a list of points that each hold a value, a time and an unreliability
 * flag. The requests share the analog, startTime and endTime fields; the average and slices
 * requests add an integer step, and the instant request has none.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.ImpulseArchive;

public class ImpulseArchiveRetroDto
{
    [JsonPropertyName("v")] public float Value { get; set; }
    [JsonPropertyName("t")] public DateTime Time { get; set; }
    /// <summary>
    /// isU marks a point as unreliable, so a point can carry a value and still be flagged.
    /// </summary>
    [JsonPropertyName("isU")] public bool IsUnreliable { get; set; }
}

public class ImpulseArchiveResponse : EndpointResponse
{
    [JsonPropertyName("retro")] public List<ImpulseArchiveRetroDto> Retro { get; set; } = new();
}

public class ImpulseArchiveAverageData : EndpointData<ImpulseArchiveAverageRequest, ImpulseArchiveResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Retro;
    public override string Route => "/api/impulse-archive/average";
}

public class ImpulseArchiveAverageRequest : EndpointRequest
{
    [JsonPropertyName("analog")] public string Analog { get; set; } = string.Empty;
    /// <summary>
    /// The range ends are nullable, so either one can be left unset.
    /// </summary>
    [JsonPropertyName("startTime")] public DateTime? StartTime { get; set; }
    [JsonPropertyName("endTime")] public DateTime? EndTime { get; set; }
    /// <summary>
    /// Step is a non-nullable int, so a step that is not set arrives as 0 rather than null, unlike
    /// the nullable times.
    /// </summary>
    [JsonPropertyName("step")] public int Step { get; set; }
}

public class ImpulseArchiveInstantData : EndpointData<ImpulseArchiveInstantRequest, ImpulseArchiveResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Retro;
    public override string Route => "/api/impulse-archive/instant";
}

public class ImpulseArchiveInstantRequest : EndpointRequest
{
    [JsonPropertyName("analog")] public string Analog { get; set; } = string.Empty;
    [JsonPropertyName("startTime")] public DateTime? StartTime { get; set; }
    [JsonPropertyName("endTime")] public DateTime? EndTime { get; set; }
}

public class ImpulseArchiveSlicesData : EndpointData<ImpulseArchiveSlicesRequest, ImpulseArchiveResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Retro;
    public override string Route => "/api/impulse-archive/slices";
}

public class ImpulseArchiveSlicesRequest : EndpointRequest
{
    [JsonPropertyName("analog")] public string Analog { get; set; } = string.Empty;
    [JsonPropertyName("startTime")] public DateTime? StartTime { get; set; }
    [JsonPropertyName("endTime")] public DateTime? EndTime { get; set; }
    [JsonPropertyName("step")] public int Step { get; set; }
}
