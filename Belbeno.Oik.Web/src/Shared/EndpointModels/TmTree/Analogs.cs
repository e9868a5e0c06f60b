/*
 * Describes an endpoint returning the analogs of one RTU on one channel: the data class binds
 * permission and route, the request carries both numeric ids, and the response carries names and
 * analogs under short JSON keys.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmAnalogsData : EndpointData<TmAnalogsRequest, TmAnalogsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    /// <summary>
    /// The int constraints keep non-numeric channel or RTU segments from matching this route.
    /// </summary>
    public override string Route => "/api/tm-tree/{channelId:int}/{rtuId:int}/a";

    /// <summary>
    /// Filled from Request and must stay in step with the Route template. Channel 3 and RTU 7 give
    /// /api/tm-tree/3/7/a.
    /// </summary>
    public override string RequestUri => $"/api/tm-tree/{Request.ChannelId}/{Request.RtuId}/a";
}

public class TmAnalogsRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmAnalogsResponse : EndpointResponse
{
    /// <summary>
    /// These short JSON names are the wire format, so renaming chN, rtuN or a changes what clients
    /// must read.
    /// </summary>
    [JsonPropertyName("chN")] public string ChannelName { get; set; } = string.Empty;

    [JsonPropertyName("rtuN")] public string RtuName { get; set; } = string.Empty;

    [JsonPropertyName("a")] public List<SharedTmAnalogDto> Analogs { get; set; } = new();
}
