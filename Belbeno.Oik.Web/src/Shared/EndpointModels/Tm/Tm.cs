/*
 * Contracts for telemetry tags: values and properties by address, values from the retro archive at
 * a given time, status and analog classes, saved tag lists, lookups, control and regulation
 * scripts, analog alarms and named tag sets. Most endpoints require the Tm permission; values from
 * retro needs Retro, and the two script endpoints need Telecontrol. TmTagsRequest names tags by
 * short address in three separate strings, and the tm, info and retro-values requests reuse it.
 * Those responses answer in the order asked, so each list lines up by position with its own string
 * of addresses.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

/// <summary>Comma-joined short addresses of statuses, analogs and accums.</summary>
public class TmTagsRequest : EndpointRequest
{
    /// <summary>
    /// Statuses, analogs and accums are separate strings, so each response list lines up with its
    /// own string. For example, two status addresses and one analog address give Statuses two items
    /// and Analogs one.
    /// </summary>
    [JsonPropertyName("s")] public string Statuses { get; set; } = string.Empty;

    [JsonPropertyName("a")] public string Analogs { get; set; } = string.Empty;

    [JsonPropertyName("c")] public string Accums { get; set; } = string.Empty;
}

public class TmData : EndpointData<TmRequest, TmResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm";
}

/// <summary>
/// Adds nothing to TmTagsRequest; it gives /api/tm a request type of its own.
/// </summary>
public class TmRequest : TmTagsRequest
{
}

/// <summary>The tags with values and properties, in the order asked.</summary>
public class TmResponse : EndpointResponse
{
    /// <summary>
    /// The full tags use SharedTmStatusDto, SharedTmAnalogDto and TmAccumDto, the same types that
    /// TmTagListResponse returns.
    /// </summary>
    [JsonPropertyName("s")] public List<SharedTmStatusDto> Statuses { get; set; } = new();
    [JsonPropertyName("a")] public List<SharedTmAnalogDto> Analogs { get; set; } = new();
    [JsonPropertyName("c")] public List<TmAccumDto> Accums { get; set; } = new();
}

public class TmInfoData : EndpointData<TmInfoRequest, TmInfoResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/info";
}

public class TmInfoRequest : TmTagsRequest
{
}

/// <summary>The tags' properties, in the order asked.</summary>
public class TmInfoResponse : EndpointResponse
{
    [JsonPropertyName("s")] public List<StatusDto> Statuses { get; set; } = new();
    [JsonPropertyName("a")] public List<AnalogDto> Analogs { get; set; } = new();
    [JsonPropertyName("c")] public List<AccumDto> Accums { get; set; } = new();

    public class StatusDto
    {
        [JsonPropertyName("cl")] public int ClassId { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("imp")] public int Importance { get; set; }
        [JsonPropertyName("ns")] public int NormalStatus { get; set; }
        /// <summary>Off, on, break, malfunction; null without a class.</summary>
        [JsonPropertyName("capt")] public string[] Captions { get; set; }
        /// <summary>Each: name, off caption, on caption; null when unset.</summary>
        [JsonPropertyName("f1")] public string[] Flag1 { get; set; }
        /// <summary>
        /// f2 to f4 have the same three-item layout as f1.
        /// </summary>
        [JsonPropertyName("f2")] public string[] Flag2 { get; set; }
        [JsonPropertyName("f3")] public string[] Flag3 { get; set; }
        [JsonPropertyName("f4")] public string[] Flag4 { get; set; }
    }

    public class AnalogDto
    {
        [JsonPropertyName("cl")] public int ClassId { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("u")] public string Unit { get; set; } = string.Empty;
        [JsonPropertyName("pr")] public int Precision { get; set; }
        [JsonPropertyName("tr")] public int Teleregulation { get; set; }
    }

    public class AccumDto
    {
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("u")] public string Unit { get; set; } = string.Empty;
        [JsonPropertyName("pr")] public int Precision { get; set; }
    }
}

/// <summary>The tags' values only, in the order asked.</summary>
public class TmValuesResponse : EndpointResponse
{
    /// <summary>
    /// Holds no names, units or classes; for the same addresses those come from TmInfoResponse.
    /// </summary>
    [JsonPropertyName("s")] public List<StatusDto> Statuses { get; set; } = new();
    [JsonPropertyName("a")] public List<AnalogDto> Analogs { get; set; } = new();
    [JsonPropertyName("c")] public List<AccumDto> Accums { get; set; } = new();

    public class StatusDto
    {
        [JsonPropertyName("s")] public int Status { get; set; }
        [JsonPropertyName("f")] public int Flags { get; set; }
        /// <summary>
        /// Statuses carry two flag ints, f and s2, while analogs and accums carry only f.
        /// </summary>
        [JsonPropertyName("s2")] public int S2Flags { get; set; }
        /// <summary>
        /// The change times in this response are read and written by UnixDateTimeConverter instead
        /// of System.Text.Json's default DateTime format.
        /// </summary>
        [JsonPropertyName("t"), JsonConverter(typeof(UnixDateTimeConverter))] public DateTime? ChangeTime { get; set; }
    }

    public class AnalogDto
    {
        [JsonPropertyName("v")] public float Value { get; set; }
        [JsonPropertyName("f")] public int Flags { get; set; }
        [JsonPropertyName("t"), JsonConverter(typeof(UnixDateTimeConverter))] public DateTime? ChangeTime { get; set; }
    }

    public class AccumDto
    {
        [JsonPropertyName("v")] public float Value { get; set; }
        [JsonPropertyName("f")] public int Flags { get; set; }
        [JsonPropertyName("t"), JsonConverter(typeof(UnixDateTimeConverter))] public DateTime? ChangeTime { get; set; }
    }
}

public class TmValuesFromRetroData : EndpointData<TmValuesFromRetroRequest, TmValuesResponse>
{
    /// <summary>
    /// Reads tag values at a past moment, so this endpoint needs Retro rather than Tm. It returns
    /// TmValuesResponse, values without properties.
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.Retro;
    public override string Route => "/api/tm/values-from-retro";
}

public class TmValuesFromRetroRequest : TmTagsRequest
{
    /// <summary>
    /// Time is a non-nullable DateTime, so a time that is not sent arrives as DateTime.MinValue
    /// rather than null.
    /// </summary>
    [JsonPropertyName("t")] public DateTime Time { get; set; }
}

/// <summary>
/// One response type serves both the status and the analog class lists.
/// </summary>
public class TmClassesResponse : EndpointResponse
{
    [JsonPropertyName("cl")] public List<Dto> Classes { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    }
}

public class TmStatusClassesData : EndpointWithoutRequestData<TmClassesResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/classes/status";
    /// <summary>
    /// Both class endpoints set CacheDuration to 60; every other endpoint in this file keeps the
    /// base value.
    /// </summary>
    public override int CacheDuration => 60;
}

public class TmAnalogClassesData : EndpointWithoutRequestData<TmClassesResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/classes/analog";
    public override int CacheDuration => 60;
}

public class TmTagListsData : EndpointWithoutRequestData<TmTagListsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/lists";
}

public class TmTagListsResponse : EndpointResponse
{
    [JsonPropertyName("l")] public List<Dto> Lists { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("isPublic")] public bool IsPublic { get; set; }
    }
}

public class TmTagListData : EndpointData<TmTagListRequest, TmTagListResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/lists/{id:guid}";
    /// <summary>
    /// Route has a guid constraint, and RequestUri puts Request.Id into the path, so the Id of
    /// TmTagListRequest has no JSON name.
    /// </summary>
    public override string RequestUri => $"/api/tm/lists/{Request.Id}";
}

public class TmTagListRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class TmTagListResponse : EndpointResponse
{
    /// <summary>
    /// A saved list answers with its name and its tags, in the same three shapes that TmResponse
    /// uses.
    /// </summary>
    [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("s")] public List<SharedTmStatusDto> Statuses { get; set; } = new();
    [JsonPropertyName("a")] public List<SharedTmAnalogDto> Analogs { get; set; } = new();
    [JsonPropertyName("c")] public List<TmAccumDto> Accums { get; set; } = new();
}

/// <summary>Filter of the tag lookups; a null option or flags means no filter on it.</summary>
public class TmLookupRequest : EndpointRequest
{
    [JsonPropertyName("f")] public int? Flags { get; set; }
    [JsonPropertyName("cto")] public int? ChangeTimeOption { get; set; }
    /// <summary>
    /// ctm and utm default to 60 rather than 0, so a request that sets an option but no minutes
    /// still carries 60.
    /// </summary>
    [JsonPropertyName("ctm")] public int ChangeTimeMinutes { get; set; } = 60;
    [JsonPropertyName("uto")] public int? UpdateTimeOption { get; set; }
    [JsonPropertyName("utm")] public int UpdateTimeMinutes { get; set; } = 60;
    /// <summary>
    /// The class ids are one string and default to empty.
    /// </summary>
    [JsonPropertyName("cl")] public string ClassIds { get; set; } = string.Empty;
}

public class TmStatusLookupData : EndpointData<TmStatusLookupRequest, TmStatusLookupResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/lookup/status";
}

public class TmStatusLookupRequest : TmLookupRequest
{
    /// <summary>
    /// S2Status is the one filter that only status lookups have, and like the options it is
    /// nullable.
    /// </summary>
    [JsonPropertyName("s2")] public int? S2Status { get; set; }
}

public class TmStatusLookupResponse : EndpointResponse
{
    [JsonPropertyName("s")] public List<SharedTmStatusDto> Statuses { get; set; } = new();
    /// <summary>How many matched; the list may be cut.</summary>
    [JsonPropertyName("tc")] public int TotalCount { get; set; }
}

public class TmAnalogLookupData : EndpointData<TmAnalogLookupRequest, TmAnalogLookupResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/lookup/analog";
}

public class TmAnalogLookupRequest : TmLookupRequest
{
}

public class TmAnalogLookupResponse : EndpointResponse
{
    [JsonPropertyName("a")] public List<SharedTmAnalogDto> Analogs { get; set; } = new();
    /// <summary>
    /// As with status lookups, tc can exceed Analogs.Count when the list is cut.
    /// </summary>
    [JsonPropertyName("tc")] public int TotalCount { get; set; }
}

public class TmControlScriptResponse : EndpointResponse
{
    [JsonPropertyName("met")] public bool IsScriptMet { get; set; }
    /// <summary>
    /// met is the result for the whole script, and each condition carries its own text and met
    /// flag.
    /// </summary>
    [JsonPropertyName("cond")] public List<Dto> Conditions { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("t")] public string Text { get; set; } = string.Empty;
        [JsonPropertyName("met")] public bool IsMet { get; set; }
    }
}

public class TmControlScriptData : EndpointData<TmControlScriptRequest, TmControlScriptResponse>
{
    /// <summary>
    /// Script checks need Telecontrol. Both the control and the regulate script endpoints answer
    /// with TmControlScriptResponse.
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.Telecontrol;
    public override string Route => "/api/actions/telecontrol-script";
}

public class TmControlScriptRequest : EndpointRequest
{
    [JsonPropertyName("s")] public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Command is typed as TmControlCommand, unlike fields such as tt that carry a client type as
    /// its number.
    /// </summary>
    [JsonPropertyName("cmd")] public TmControlCommand Command { get; set; }
}

public class TmRegulateScriptData : EndpointData<TmRegulateScriptRequest, TmControlScriptResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Telecontrol;
    public override string Route => "/api/actions/regulate-script";
}

public class TmRegulateScriptRequest : EndpointRequest
{
    [JsonPropertyName("a")] public string Analog { get; set; } = string.Empty;
}

public class TmAnalogAlarmsData : EndpointData<TmAnalogAlarmsRequest, TmAnalogAlarmsResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/alarms";
}

public class TmAnalogAlarmsRequest : EndpointRequest
{
    /// <summary>
    /// The analog goes under n here, not under a as in the regulate request.
    /// </summary>
    [JsonPropertyName("n")] public string Analog { get; set; } = string.Empty;
}

public class TmAnalogAlarmsResponse : EndpointResponse
{
    [JsonPropertyName("alrm")] public List<Dto> TmAlarms { get; set; } = new();

    public class Dto
    {
        [JsonPropertyName("t")] public int Type { get; set; }
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("imp")] public int Importance { get; set; }
        [JsonPropertyName("iiu")] public bool IsInUse { get; set; }
        [JsonPropertyName("ia")] public bool IsActive { get; set; }
        /// <summary>
        /// The three flags iiu, ia and ie are independent bools on each alarm.
        /// </summary>
        [JsonPropertyName("ie")] public bool IsEditable { get; set; }
        [JsonPropertyName("tn")] public string ThresholdName { get; set; } = string.Empty;
        [JsonPropertyName("sn")] public string StateName { get; set; } = string.Empty;
    }
}

public class TmTagNamedSetCreateData : EndpointData<TmTagNamedSetCreateRequest, TmTagNamedSetResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/named-sets/create";
}

public class TmTagNamedSetCreateRequest : EndpointRequest
{
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    /// <summary>The client's TmType number of the set's tags.</summary>
    [JsonPropertyName("tt")] public int TmType { get; set; }
    /// <summary>
    /// The addresses go as a JSON list of strings here, not as the comma-joined strings of
    /// TmTagsRequest.
    /// </summary>
    [JsonPropertyName("tma")] public List<string> TmAddrStrings { get; set; } = new();
}

public class TmTagNamedSetDeleteData : EndpointData<TmTagNamedSetDeleteRequest, TmTagNamedSetResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/named-sets/delete";
}

public class TmTagNamedSetDeleteRequest : EndpointRequest
{
    [JsonPropertyName("n")] public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Delete names the set only by n and tt, so that pair picks the set to remove.
    /// </summary>
    [JsonPropertyName("tt")] public int TmType { get; set; }
}

/// <summary>
/// An empty response shared by create and delete; it adds nothing to EndpointResponse.
/// </summary>
public class TmTagNamedSetResponse : EndpointResponse
{
}

/// <summary>The values of all tags of the named sets.</summary>
public class TmTagNamedSetFetchAllData : EndpointData<TmTagNamedSetFetchAllRequest, TmTagNamedSetFetchUpdatedResponse>
{
    /// <summary>
    /// The fetch-all endpoint reuses the request and response types of the updated fetch, so both
    /// routes return the same shape and only the route differs.
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/named-sets/all";
}

/// <summary>
/// Adds nothing to TmTagNamedSetFetchUpdatedRequest.
/// </summary>
public class TmTagNamedSetFetchAllRequest : TmTagNamedSetFetchUpdatedRequest
{
}

/// <summary>The values of the named sets' tags changed since the last fetch.</summary>
public class TmTagNamedSetFetchUpdatedData : EndpointData<TmTagNamedSetFetchUpdatedRequest, TmTagNamedSetFetchUpdatedResponse>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/tm/named-sets/updated";
}
