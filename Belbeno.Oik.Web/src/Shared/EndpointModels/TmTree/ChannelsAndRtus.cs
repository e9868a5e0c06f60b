/*
 * Returns channels and RTUs together in one response, under "ch" and "rtu". It takes no request,
 * requires Tm permission and has a cache duration of 60.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmChannelsAndRtusData : EndpointWithoutRequestData<TmChannelsAndRtusResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    /// <summary>
    /// The int constraint in "/api/tm-tree/{channelId:int}" keeps this literal "ch-and-rtu" segment
    /// from being read as a channel id.
    /// </summary>
    public override string Route => "/api/tm-tree/ch-and-rtu";

    public override int CacheDuration => 60;
}

public class TmChannelsAndRtusResponse : EndpointResponse
{
    [JsonPropertyName("ch")] public List<TmChannelDto> Channels { get; set; } = new();

    [JsonPropertyName("rtu")] public List<TmRtuDto> Rtus { get; set; } = new();
}
