/*
 * Defines a Tm-permission endpoint at /api/tm/blocked-events that takes no request. Its response
 * is a list of tags, each with an address string, a name and an optional block time.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagsWithBlockedEventsData : EndpointWithoutRequestData<TmTagsWithBlockedEventsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    public override string Route => "/api/tm/blocked-events";
}

public class TmTagsWithBlockedEventsResponse : EndpointResponse
{
    public class Dto
    {
        [JsonPropertyName("tma")] public string TmAddrString { get; set; } = string.Empty;

        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;

        /// <summary>
        /// This is nullable, so a tag can appear in the list without a block time.
        /// </summary>
        [JsonPropertyName("ebt")] public DateTime? EventBlockTime { get; set; }
    }

    [JsonPropertyName("t")] public List<Dto> Tags { get; set; } = new();
}
