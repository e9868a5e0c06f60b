/*
 * Defines the tm-tree endpoint that lists the RTUs of one channel. RequestUri builds the path from
 * ChannelId, and the response returns the channel name with its RTU list.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmRtusData : EndpointData<TmRtusRequest, TmRtusResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    public override string Route => "/api/tm-tree/{channelId:int}";

    /// <summary>
    /// For example, ChannelId 5 gives "/api/tm-tree/5", which matches the int-constrained template
    /// above.
    /// </summary>
    public override string RequestUri => $"/api/tm-tree/{Request.ChannelId}";

    public override int CacheDuration => 60;
}

public class TmRtusRequest : EndpointRequest
{
    public int ChannelId { get; set; }
}

public class TmRtusResponse : EndpointResponse
{
    [JsonPropertyName("chN")] public string ChannelName { get; set; } = string.Empty;

    [JsonPropertyName("rtu")] public List<TmRtuDto> Rtus { get; set; } = new();
}
