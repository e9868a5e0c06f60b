/*
 * Defines the Tm-permission endpoint at /api/tm/values, which is declared for POST with GET as the
 * alternative method. Its request names the wanted statuses, analogs and accums as three strings.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmValuesData : EndpointData<TmValuesRequest, TmValuesResponse>
{
    public override HttpMethod HttpMethod => HttpMethod.Post;

    public override HttpMethod AlternativeHttpMethod => HttpMethod.Get;

    public override UserPermissions RequiredPermission => UserPermissions.Tm;

    public override string Route => "/api/tm/values";
}

public class TmValuesRequest : EndpointRequest
{
    /// <summary>
    /// Each category is a single string rather than a list. The keys "s", "a" and "c" match the
    /// list keys in TmTagNamedSetFetchUpdatedResponse.
    /// </summary>
    [JsonPropertyName("s")] public string Statuses { get; set; } = string.Empty;

    [JsonPropertyName("a")] public string Analogs { get; set; } = string.Empty;

    [JsonPropertyName("c")] public string Accums { get; set; } = string.Empty;
}
