/*
 * Declares two read endpoints that take no request, and both need the Events permission. One
 * returns full alert records. The other returns a digest holding only the importance and the
 * active and unacknowledged flags. Each response carries its list under the JSON key "al", and the
 * short JSON names on the Dto properties are the wire form that client and API must share.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Alerts;

public class AlertsData : EndpointWithoutRequestData<AlertsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/alerts";
}

public class AlertsResponse : EndpointResponse
{
    [JsonPropertyName("al")] public List<Dto> Alerts { get; set; } = new();

    public class Dto
    {
        /// <summary>
        /// A byte array goes over JSON as a base64 string; an alert whose JSON has no "id" reads as
        /// an empty array, not null.
        /// </summary>
        [JsonPropertyName("id")] public byte[] Id { get; set; } = Array.Empty<byte>();
        [JsonPropertyName("imp")] public int Importance { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("typ")] public string Type { get; set; } = string.Empty;
        [JsonPropertyName("onT")] public DateTime? OnTime { get; set; }
        [JsonPropertyName("offT")] public DateTime? OffTime { get; set; }
        [JsonPropertyName("isUnack")] public bool IsUnacked { get; set; }
        [JsonPropertyName("isAct")] public bool IsActive { get; set; }
        [JsonPropertyName("dispV")] public string CurrentValueString { get; set; } = string.Empty;
        [JsonPropertyName("tm")] public string TmAddr { get; set; } = string.Empty;
        [JsonPropertyName("t")] public DateTime? CurrentValueTime { get; set; }
        [JsonPropertyName("ackT")] public DateTime? AckTime { get; set; }
        /// <summary>
        /// Unlike the other strings it has no initializer, so it stays null when the JSON leaves
        /// "ackU" out.
        /// </summary>
        [JsonPropertyName("ackU")] public string AckUser { get; set; }
    }
}

public class AlertsDigestData : EndpointWithoutRequestData<AlertsDigestResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/alerts/digest";
}

public class AlertsDigestResponse : EndpointResponse
{
    [JsonPropertyName("al")] public List<Dto> Alerts { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("imp")] public int Importance { get; set; }
        [JsonPropertyName("isAct")] public bool IsActive { get; set; }
        /// <summary>
        /// Same JSON key "isUnack" as the full Dto's IsUnacked, so both shapes read the flag from
        /// one field name.
        /// </summary>
        [JsonPropertyName("isUnack")] public bool IsActiveUnacked { get; set; }
    }
}
