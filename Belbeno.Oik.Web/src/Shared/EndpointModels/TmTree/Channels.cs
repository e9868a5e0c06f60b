/*
 * Defines the root tm-tree endpoint, which takes no request, requires Tm permission, has a cache
 * duration of 60 and returns every channel under the key "ch".
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmChannelsData : EndpointWithoutRequestData<TmChannelsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    public override string Route => "/api/tm-tree";

    public override int CacheDuration => 60;
}

public class TmChannelsResponse : EndpointResponse
{
    [JsonPropertyName("ch")] public List<TmChannelDto> Channels { get; set; } = new();
}
