/*
 * Defines the status listing for one channel and RTU, at the tm-tree path ending in "/s", guarded
 * by Tm permission. The response returns the channel name, the RTU name and the statuses.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmStatusesData : EndpointData<TmStatusesRequest, TmStatusesResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    public override string Route => "/api/tm-tree/{channelId:int}/{rtuId:int}/s";

    /// <summary>
    /// For example, ChannelId 1 and RtuId 9 give "/api/tm-tree/1/9/s". This must keep the same
    /// segments as Route.
    /// </summary>
    public override string RequestUri => $"/api/tm-tree/{Request.ChannelId}/{Request.RtuId}/s";
}

public class TmStatusesRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmStatusesResponse : EndpointResponse
{
    [JsonPropertyName("chN")] public string ChannelName { get; set; } = string.Empty;

    [JsonPropertyName("rtuN")] public string RtuName { get; set; } = string.Empty;

    /// <summary>
    /// The key "s" matches the status key used in the Tm endpoint models.
    /// </summary>
    [JsonPropertyName("s")] public List<TmStatusDto> Statuses { get; set; } = new();
}
