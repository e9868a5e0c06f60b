/*
 * Contracts for the map list and for one map's view settings, both behind the Tm permission.
 * MapsData returns id and name pairs, and MapData takes one of those ids to return the map's
 * source, zoom limits, starting zoom and center.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Maps;

public class MapsData : EndpointWithoutRequestData<MapsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/maps";
}

public class MapsResponse : EndpointResponse
{
    [JsonPropertyName("m")] public List<Dto> Maps { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    }
}

public class MapData : EndpointData<MapRequest, MapResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/maps/{id:int}";
    /// <summary>
    /// Route is the template with an int constraint on id. RequestUri fills that template from
    /// Request.Id, so for Id 7 the client calls /api/maps/7.
    /// </summary>
    public override string RequestUri => $"/api/maps/{Request.Id}";
}

public class MapRequest : EndpointRequest
{
    /// <summary>
    /// Id has no JsonPropertyName; MapData.RequestUri puts it into the path.
    /// </summary>
    public int Id { get; set; }
}

public class MapResponse : EndpointResponse
{
    [JsonPropertyName("id")] public int MapId { get; set; }
    [JsonPropertyName("src")] public int SourceId { get; set; }
    [JsonPropertyName("zMin")] public int ZoomMin { get; set; }
    [JsonPropertyName("zMax")] public int ZoomMax { get; set; }
    [JsonPropertyName("z")] public int Zoom { get; set; }
    [JsonPropertyName("lat")] public double CenterLatitude { get; set; }
    [JsonPropertyName("lon")] public double CenterLongitude { get; set; }
}
