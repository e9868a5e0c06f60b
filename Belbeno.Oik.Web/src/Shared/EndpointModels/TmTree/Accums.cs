/*
 * Defines the accum listing for one channel and RTU in the tm-tree. The route takes two int
 * segments and ends in "/i", and RequestUri fills those segments from the request. The response
 * returns the channel name, the RTU name and the accums.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmAccumsData : EndpointData<TmAccumsRequest, TmAccumsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    /// <summary>
    /// The route template and RequestUri must stay in step. For example, ChannelId 3 and RtuId 7
    /// give "/api/tm-tree/3/7/i", which this template matches.
    /// </summary>
    public override string Route => "/api/tm-tree/{channelId:int}/{rtuId:int}/i";

    public override string RequestUri => $"/api/tm-tree/{Request.ChannelId}/{Request.RtuId}/i";
}

public class TmAccumsRequest : EndpointRequest
{
    /// <summary>
    /// These properties have no JsonPropertyName. They reach the server as path segments built by
    /// RequestUri.
    /// </summary>
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmAccumsResponse : EndpointResponse
{
    [JsonPropertyName("chN")] public string ChannelName { get; set; } = string.Empty;

    [JsonPropertyName("rtuN")] public string RtuName { get; set; } = string.Empty;

    [JsonPropertyName("i")] public List<TmAccumDto> Accums { get; set; } = new();
}
