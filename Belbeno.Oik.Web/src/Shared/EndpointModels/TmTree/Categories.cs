/*
 * Defines the tm-tree endpoint for one channel and RTU with no suffix, guarded by Tm permission
 * and given a cache duration of 60. The response echoes both ids back along with the channel and
 * RTU names.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmCategoriesData : EndpointData<TmCategoriesRequest, TmCategoriesResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    public override string Route => "/api/tm-tree/{channelId:int}/{rtuId:int}";

    /// <summary>
    /// For example, ChannelId 2 and RtuId 4 give "/api/tm-tree/2/4". The "/i" and "/s" routes
    /// extend this same path.
    /// </summary>
    public override string RequestUri => $"/api/tm-tree/{Request.ChannelId}/{Request.RtuId}";

    /// <summary>
    /// The "/i" and "/s" routes beside this one set no CacheDuration. This one does.
    /// </summary>
    public override int CacheDuration => 60;
}

public class TmCategoriesRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmCategoriesResponse : EndpointResponse
{
    /// <summary>
    /// The ids come back in the body, so the caller can match the names to the channel and RTU it
    /// asked for.
    /// </summary>
    [JsonPropertyName("chId")] public int ChannelId { get; set; }

    [JsonPropertyName("rtuId")] public int RtuId { get; set; }

    [JsonPropertyName("chN")] public string ChannelName { get; set; } = string.Empty;

    [JsonPropertyName("rtuN")] public string RtuName { get; set; } = string.Empty;
}
