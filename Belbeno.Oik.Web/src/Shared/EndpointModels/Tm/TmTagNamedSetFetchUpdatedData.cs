/*
 * Request and response models for fetching updated tag records in three categories: statuses,
 * analogs and accums. The request carries one name string per category, and the response returns
 * one list of record DTOs per category.
 */
using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmTagNamedSetFetchUpdatedRequest : EndpointRequest
{
    [JsonPropertyName("ns")] public string NameStatuses { get; set; } = string.Empty;

    [JsonPropertyName("na")] public string NameAnalogs { get; set; } = string.Empty;

    [JsonPropertyName("nc")] public string NameAccums { get; set; } = string.Empty;

    /// <summary>
    /// The keys here are long lowercase words, not the short JSON names ("ns", "na", "nc"), so the
    /// dictionary form and the JSON form of this request do not share keys. Empty strings are kept
    /// as empty values, not left out.
    /// </summary>
    public override Dictionary<string, string> ToDictionary()
    {
        return new Dictionary<string, string>
        {
            ["namestatuses"] = NameStatuses,
            ["nameanalogs"] = NameAnalogs,
            ["nameaccums"] = NameAccums
        };
    }
}

public class TmTagNamedSetFetchUpdatedResponse : EndpointResponse
{
    [JsonPropertyName("s")] public List<TmStatusRecordDto> Statuses { get; set; } = new();

    [JsonPropertyName("a")] public List<TmAnalogRecordDto> Analogs { get; set; } = new();

    [JsonPropertyName("c")] public List<TmAccumRecordDto> Accums { get; set; } = new();
}
