/*
 * Request and response contracts for three events endpoints: the filtered events archive, the
 * saved archive filter templates and the note tags. Each Data class ties a route to its request
 * and response types. The archive and templates endpoints also require the Events permission. The
 * archive request carries the filter, and its response returns SharedEventDto items with two
 * counts. Every field goes over the wire under the short name in its JsonPropertyName, so renaming
 * a property is harmless but changing one of those names breaks the client and server contract.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Events;

public class EventsArchiveData : EndpointData<EventsArchiveRequest, EventsArchiveResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/events/archive";
}

/// <summary>Lists are comma-joined; bit sets are the ints of the client's flag enums.</summary>
public class EventsArchiveRequest : EndpointRequest
{
    /// <summary>
    /// start and end are nullable, so either side of the time range can be left unset.
    /// </summary>
    [JsonPropertyName("start")] public DateTime? StartTime { get; set; }
    [JsonPropertyName("end")] public DateTime? EndTime { get; set; }
    [JsonPropertyName("imp")] public int Importances { get; set; }
    [JsonPropertyName("typ")] public int Types { get; set; }
    /// <summary>
    /// The string fields with plural names carry the comma-joined lists. All the string fields
    /// default to empty rather than null.
    /// </summary>
    [JsonPropertyName("s")] public string Statuses { get; set; } = string.Empty;
    [JsonPropertyName("a")] public string Analogs { get; set; } = string.Empty;
    [JsonPropertyName("excludeFromReserve")] public bool ExcludeFromReserve { get; set; }
    /// <summary>
    /// Unlike ExcludeFromReserve, the two note flags are nullable, so each has a third state
    /// besides true and false.
    /// </summary>
    [JsonPropertyName("hasNoteComment")] public bool? HasNoteComment { get; set; }
    [JsonPropertyName("hasNoteTime")] public bool? HasNoteTime { get; set; }
    [JsonPropertyName("noteTagIds")] public string NoteTagIds { get; set; } = string.Empty;
    [JsonPropertyName("cl")] public string StatusClassIds { get; set; } = string.Empty;
    [JsonPropertyName("uaCategories")] public string UserActionsCategories { get; set; } = string.Empty;
    [JsonPropertyName("source")] public int Source { get; set; }
    [JsonPropertyName("equipment")] public string Equipment { get; set; } = string.Empty;
}

public class EventsArchiveResponse : EndpointResponse
{
    /// <summary>How many events are in the list.</summary>
    [JsonPropertyName("count")] public int Count { get; set; }
    /// <summary>How many events matched (the list may be cut).</summary>
    [JsonPropertyName("totalCount")] public int TotalCount { get; set; }
    [JsonPropertyName("ev")] public List<SharedEventDto> Events { get; set; } = new();
}

public class EventsArchiveFilterTemplatesData : EndpointWithoutRequestData<EventsArchiveFilterTemplatesResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/events/filter-templates";
}

public class EventsArchiveFilterTemplatesResponse : EndpointResponse
{
    [JsonPropertyName("t")] public List<Dto> Templates { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        /// <summary>The template's filter, as JSON.</summary>
        [JsonPropertyName("j")] public string Json1 { get; set; } = string.Empty;
    }
}

/// <summary>
/// Sets no RequiredPermission, unlike the other two endpoints here, so it keeps whatever the base
/// class gives.
/// </summary>
public class EventsTagsData : EndpointWithoutRequestData<EventsTagsResponse>
{
    public override string Route => "/api/events/tags";
}

public class EventsTagsResponse : EndpointResponse
{
    [JsonPropertyName("t")] public List<Dto> Tags { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        /// <summary>
        /// o carries the tag's order index apart from its Guid id and its name.
        /// </summary>
        [JsonPropertyName("o")] public int OrderIx { get; set; }
    }
}
