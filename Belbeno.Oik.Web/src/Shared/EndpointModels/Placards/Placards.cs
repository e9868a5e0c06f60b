/*
 * Contracts for placards: the list of placed placards, the list of placard types and an index
 * check. The two list endpoints require the Tm permission and take no request. Each placard
 * carries its type both as an int id and as a name, along with who placed it and when, an optional
 * index, a comment, and the scheme and object it sits on.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Placards;

public class PlacardsData : EndpointWithoutRequestData<PlacardsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/placards";
}

public class PlacardsResponse : EndpointResponse
{
    [JsonPropertyName("pl")] public List<Dto> Placards { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("typId")] public int TypeId { get; set; }
        [JsonPropertyName("typN")] public string TypeName { get; set; } = string.Empty;
        [JsonPropertyName("t")] public DateTime CreatedTime { get; set; }
        [JsonPropertyName("u")] public string Operator { get; set; } = string.Empty;
        /// <summary>
        /// idx is nullable, so a placard can have no index.
        /// </summary>
        [JsonPropertyName("idx")] public int? Index { get; set; }
        [JsonPropertyName("comm")] public string Comment { get; set; } = string.Empty;
        [JsonPropertyName("schId")] public Guid LocationSchemeId { get; set; }
        [JsonPropertyName("schN")] public string LocationScheme { get; set; } = string.Empty;
        [JsonPropertyName("objId")] public int TobObject { get; set; }
    }
}

public class PlacardTypesData : EndpointWithoutRequestData<PlacardTypesResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/placards/types";
}

public class PlacardTypesResponse : EndpointResponse
{
    [JsonPropertyName("pl")] public List<Dto> Placards { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("action")] public int Action { get; set; }
        /// <summary>
        /// Icon has no initializer and can be null. System.Text.Json writes a byte array as a
        /// Base64 string.
        /// </summary>
        [JsonPropertyName("icon")] public byte[] Icon { get; set; }
    }
}

/// <summary>
/// Pairs a type id with an optional index. The answer comes back as the single bool r in
/// PlacardsIsIndexTakenResponse.
/// </summary>
public class PlacardsIsIndexTakenRequest : EndpointRequest
{
    /// <summary>
    /// TypeId and Index have no JsonPropertyName, so they go by their property names.
    /// </summary>
    public int TypeId { get; set; }

    public int? Index { get; set; }
}

public class PlacardsIsIndexTakenResponse : EndpointResponse
{
    [JsonPropertyName("r")] public bool Result { get; set; }
}
