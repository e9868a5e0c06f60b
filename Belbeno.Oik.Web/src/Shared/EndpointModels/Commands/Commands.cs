/*
 * Declares the operator command endpoints: each *Data class fixes a route under /api/actions,
 * /api/placards or /api/events and the permission the caller needs, and pairs it with a *Request
 * class whose properties travel under their short JSON names. Every one derives from
 * EndpointWithoutResponseData, so ToJson writes the request into the body of a POST and nothing is
 * read back. Telecontrol and teleregulation need Telecontrol, status and analog edits need
 * SetStatus or SetAnalog, alert removal and notes need Events, acknowledgement needs Ack, placards
 * need Tm and event blocking needs BlockManually.
 */
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

// Commands: no answer body; a refusal comes back as an error status. Tags are sent by their short
// address strings ("ch:rtu:point").

public class TelecontrolData : EndpointWithoutResponseData<TelecontrolRequest>
{
    /// <summary>
    /// Telecontrol, teleregulation and the telecontrol password are gated by this one permission,
    /// so a user who holds it may call all three.
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.Telecontrol;
    public override string Route => "/api/actions/telecontrol";
}

public class TelecontrolRequest : EndpointRequest
{
    [JsonPropertyName("s")] public string Status { get; set; } = string.Empty;
    /// <summary>
    /// The shared JSON options add no enum converter, so the command goes over the wire as its
    /// numeric value, as do the other enums in these requests.
    /// </summary>
    [JsonPropertyName("cmd")] public TmControlCommand Command { get; set; }
    [JsonPropertyName("ovr")] public bool OverrideControlScript { get; set; }
}

public class TeleregulateData : EndpointWithoutResponseData<TeleregulateRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Telecontrol;
    public override string Route => "/api/actions/teleregulate";
}

public class TeleregulateRequest : EndpointRequest
{
    [JsonPropertyName("a")] public string Analog { get; set; } = string.Empty;
    [JsonPropertyName("cmd")] public TmRegulateCommand Command { get; set; }
    /// <summary>
    /// Code and Value are both optional, and the shared options don't ignore nulls, so an unset one
    /// is written as "code": null or "value": null rather than left out.
    /// </summary>
    [JsonPropertyName("code")] public int? Code { get; set; }
    [JsonPropertyName("value")] public float? Value { get; set; }
    [JsonPropertyName("ovr")] public bool OverrideControlScript { get; set; }
}

public class InputTelecontrolPasswordData : EndpointWithoutResponseData<InputTelecontrolPasswordRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Telecontrol;
    public override string Route => "/api/actions/telecontrol-password";
}

public class InputTelecontrolPasswordRequest : EndpointRequest
{
    /// <summary>
    /// The password travels as a JSON string in the POST body, like every other field here.
    /// </summary>
    [JsonPropertyName("p")] public string Password { get; set; } = string.Empty;
}

public class SetStatusesData : EndpointWithoutResponseData<SetStatusesRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetStatus;
    public override string Route => "/api/actions/set-statuses";
}

/// <summary>Parallel lists: Statuses[i] is set to Values[i].</summary>
public class SetStatusesRequest : EndpointRequest
{
    /// <summary>
    /// Pairing is by index only, so Values must be filled in the same order as Statuses: Statuses
    /// ["1:2:3", "1:2:4"] with Values [1, 0] sets the first to 1 and the second to 0.
    /// </summary>
    [JsonPropertyName("s")] public List<string> Statuses { get; set; } = new();
    [JsonPropertyName("v")] public List<int> Values { get; set; } = new();
}

public class SwitchStatusManuallyData : EndpointWithoutResponseData<SwitchStatusManuallyRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetStatus;
    public override string Route => "/api/actions/switch-status-manually";
}

public class SwitchStatusManuallyRequest : EndpointRequest
{
    [JsonPropertyName("s")] public string Status { get; set; } = string.Empty;
    [JsonPropertyName("alsoBlockManually")] public bool AlsoBlockManually { get; set; }
}

public class SetStatusBackdateManuallyData : EndpointWithoutResponseData<SetStatusBackdateManuallyRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetStatus;
    public override string Route => "/api/actions/set-status-backdate-manually";
}

public class SetStatusBackdateManuallyRequest : EndpointRequest
{
    [JsonPropertyName("s")] public string Status { get; set; } = string.Empty;
    [JsonPropertyName("v")] public int Value { get; set; }
    /// <summary>
    /// System.Text.Json writes the time in ISO 8601 and keeps its Kind: a Utc value ends in Z, a
    /// Local one carries its offset, and an Unspecified one has neither.
    /// </summary>
    [JsonPropertyName("t")] public DateTime Time { get; set; }
}

public class SetNormalStatusData : EndpointWithoutResponseData<SetNormalStatusRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetStatus;
    public override string Route => "/api/actions/set-normal-status";
}

public class SetNormalStatusRequest : EndpointRequest
{
    [JsonPropertyName("s")] public string Status { get; set; } = string.Empty;
    [JsonPropertyName("ns")] public TmCommandNormalStatus NormalStatus { get; set; }
}

public class ToggleStatusFlagsData : EndpointWithoutResponseData<ToggleStatusFlagsRequest>
{
    /// <summary>
    /// The route says switch-status-flags while the classes say Toggle; the server matches the
    /// route string, not the class name.
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.SetStatus;
    public override string Route => "/api/actions/switch-status-flags";
}

public class ToggleStatusFlagsRequest : EndpointRequest
{
    [JsonPropertyName("s")] public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Flags is a plain int passed through unchanged; the same "f" and "cmd" keys appear in the
    /// analog flag request below.
    /// </summary>
    [JsonPropertyName("f")] public int Flags { get; set; }
    [JsonPropertyName("cmd")] public TmToggleFlagCommand Command { get; set; }
}

public class ToggleAnalogFlagsData : EndpointWithoutResponseData<ToggleAnalogFlagsRequest>
{
    /// <summary>
    /// Analog flag toggles are gated by SetAnalog, not SetStatus, although the request has the same
    /// shape as the status one with "a" in place of "s".
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.SetAnalog;
    public override string Route => "/api/actions/switch-analog-flags";
}

public class ToggleAnalogFlagsRequest : EndpointRequest
{
    [JsonPropertyName("a")] public string Analog { get; set; } = string.Empty;
    [JsonPropertyName("f")] public int Flags { get; set; }
    [JsonPropertyName("cmd")] public TmToggleFlagCommand Command { get; set; }
}

public class SetAnalogsData : EndpointWithoutResponseData<SetAnalogsRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetAnalog;
    public override string Route => "/api/actions/set-analogs";
}

/// <summary>Parallel lists: Analogs[i] is set to Values[i].</summary>
public class SetAnalogsRequest : EndpointRequest
{
    [JsonPropertyName("a")] public List<string> Analogs { get; set; } = new();
    /// <summary>
    /// Values[i] belongs to Analogs[i], as with the status lists; a value beyond float precision is
    /// rounded before it is serialized.
    /// </summary>
    [JsonPropertyName("v")] public List<float> Values { get; set; } = new();
}

public class SetAnalogManuallyData : EndpointWithoutResponseData<SetAnalogManuallyRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetAnalog;
    public override string Route => "/api/actions/set-analog-manually";
}

public class SetAnalogManuallyRequest : EndpointRequest
{
    [JsonPropertyName("a")] public string Analog { get; set; } = string.Empty;
    [JsonPropertyName("v")] public float Value { get; set; }
    [JsonPropertyName("alsoBlockManually")] public bool AlsoBlockManually { get; set; }
}

public class SetAnalogBackdateManuallyData : EndpointWithoutResponseData<SetAnalogBackdateManuallyRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.SetAnalog;
    public override string Route => "/api/actions/set-analog-backdate-manually";
}

public class SetAnalogBackdateManuallyRequest : EndpointRequest
{
    [JsonPropertyName("a")] public string Analog { get; set; } = string.Empty;
    [JsonPropertyName("v")] public float Value { get; set; }
    /// <summary>
    /// Same time rules as the status back-date request: the DateTime's Kind decides whether Z, an
    /// offset or no zone suffix is written.
    /// </summary>
    [JsonPropertyName("t")] public DateTime Time { get; set; }
}

public class RemoveAlertData : EndpointWithoutResponseData<RemoveAlertRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/actions/remove-alert";
}

public class RemoveAlertRequest : EndpointRequest
{
    /// <summary>
    /// Same byte[] form as AlertsResponse.Dto.Id, written as a base64 string.
    /// </summary>
    [JsonPropertyName("id")] public byte[] Id { get; set; } = Array.Empty<byte>();
}

public class RemoveAlertsData : EndpointWithoutResponseData<RemoveAlertsRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/actions/remove-alerts";
}

public class RemoveAlertsRequest : EndpointRequest
{
    /// <summary>
    /// Written as a JSON array of base64 strings, one per alert; an empty list goes as [].
    /// </summary>
    [JsonPropertyName("ids")] public List<byte[]> Ids { get; set; } = new();
}

public class AckData : EndpointWithoutResponseData<AckRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Ack;
    public override string Route => "/api/actions/ack";
}

/// <summary>Comma-joined short addresses of the statuses and analogs to acknowledge (sent as arrays).</summary>
public class AckRequest : EndpointRequest
{
    /// <summary>
    /// The converter turns the comma-joined string into a JSON array: "1:2:3,1:2:4" is sent as
    /// ["1:2:3","1:2:4"], "1:2:3,,1:2:4" also gives two entries because empty pieces are dropped,
    /// and an empty string is sent as [].
    /// </summary>
    [JsonPropertyName("s"), JsonConverter(typeof(CommaListJsonConverter))] public string Statuses { get; set; } = string.Empty;
    [JsonPropertyName("a"), JsonConverter(typeof(CommaListJsonConverter))] public string Analogs { get; set; } = string.Empty;
}

/// <summary>
/// Carries no fields: EmptyEndpointRequest serializes to {}, so the POST body is an empty JSON
/// object.
/// </summary>
public class AckAllData : EndpointWithoutResponseData<EmptyEndpointRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Ack;
    public override string Route => "/api/actions/ack-all";
}

public class AddPlacardData : EndpointWithoutResponseData<AddPlacardRequest>
{
    /// <summary>
    /// Placard changes live under /api/placards rather than /api/actions and need Tm.
    /// </summary>
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/placards/add";
}

public class AddPlacardRequest : EndpointRequest
{
    /// <summary>
    /// The three Tob numbers use the same "sch", "typ" and "obj" keys as
    /// SchemeBindingsResponse.Dto; only adding sends them, and update, move and remove identify the
    /// placard by Id instead.
    /// </summary>
    [JsonPropertyName("typId")] public int TypeId { get; set; }
    /// <summary>
    /// Index is optional and, like any unset nullable here, is written as null rather than omitted.
    /// </summary>
    [JsonPropertyName("idx")] public int? Index { get; set; }
    [JsonPropertyName("comm")] public string Comment { get; set; } = string.Empty;
    [JsonPropertyName("sch")] public int TobScheme { get; set; }
    [JsonPropertyName("typ")] public int TobType { get; set; }
    [JsonPropertyName("obj")] public int TobObject { get; set; }
    [JsonPropertyName("sc")] public float Scale { get; set; }
    [JsonPropertyName("pos")] public int Position { get; set; }
    [JsonPropertyName("eq")] public string EquipmentName { get; set; } = string.Empty;
}

public class UpdatePlacardData : EndpointWithoutResponseData<UpdatePlacardRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/placards/update";
}

public class UpdatePlacardRequest : EndpointRequest
{
    /// <summary>
    /// Add has no Id; update, move and remove name an existing placard by this Guid.
    /// </summary>
    [JsonPropertyName("id")] public Guid Id { get; set; }
    [JsonPropertyName("idx")] public int? Index { get; set; }
    [JsonPropertyName("comm")] public string Comment { get; set; } = string.Empty;
    [JsonPropertyName("sc")] public float Scale { get; set; }
    [JsonPropertyName("pos")] public int Position { get; set; }
    [JsonPropertyName("eq")] public string EquipmentName { get; set; } = string.Empty;
}

public class MovePlacardData : EndpointWithoutResponseData<MovePlacardRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/placards/move";
}

public class MovePlacardRequest : EndpointRequest
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
    /// <summary>
    /// Each offset is nullable on its own, so a move may send one axis with a number and the other
    /// as null.
    /// </summary>
    [JsonPropertyName("x")] public int? OffsetX { get; set; }
    [JsonPropertyName("y")] public int? OffsetY { get; set; }
    [JsonPropertyName("eq")] public string EquipmentName { get; set; } = string.Empty;
}

public class RemovePlacardData : EndpointWithoutResponseData<RemovePlacardRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Tm;
    public override string Route => "/api/placards/remove";
}

public class RemovePlacardRequest : EndpointRequest
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
    [JsonPropertyName("eq")] public string EquipmentName { get; set; } = string.Empty;
}

public class BlockTagEventsTemporarilyData : EndpointWithoutResponseData<BlockTagEventsTemporarilyRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.BlockManually;
    public override string Route => "/api/actions/block-tag-events";
}

public class BlockTagEventsTemporarilyRequest : EndpointRequest
{
    /// <summary>The tag's full address string (TmAddr.ToString()).</summary>
    [JsonPropertyName("tag")] public string Tag { get; set; } = string.Empty;
    /// <summary>
    /// EndBlockTime follows the same DateTime rules as the back-date requests; its Kind decides the
    /// zone suffix.
    /// </summary>
    [JsonPropertyName("end")] public DateTime EndBlockTime { get; set; }
    [JsonPropertyName("r")] public string Reason { get; set; } = string.Empty;
}

public class UnblockTagEventsData : EndpointWithoutResponseData<UnblockTagEventsRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.BlockManually;
    public override string Route => "/api/actions/unblock-tag-events";
}

public class UnblockTagEventsRequest : EndpointRequest
{
    /// <summary>
    /// Unlike the placard and command requests, blocking and unblocking name the tag in the "tag"
    /// key rather than in "s" or "a".
    /// </summary>
    [JsonPropertyName("tag")] public string Tag { get; set; } = string.Empty;
}

public class SetEventNotesData : EndpointWithoutResponseData<SetEventNotesRequest>
{
    public override UserPermissions RequiredPermission => UserPermissions.Events;
    public override string Route => "/api/events/notes";
}

public class SetEventNotesRequest : EndpointRequest
{
    /// <summary>
    /// Elix has no initializer and every other field but Comment is nullable, so any of them may go
    /// over the wire as JSON null.
    /// </summary>
    [JsonPropertyName("elix")] public TmEventElixDto Elix { get; set; }
    [JsonPropertyName("uaId")] public Guid? UserActionId { get; set; }
    [JsonPropertyName("evT")] public DateTime? EventTime { get; set; }
    [JsonPropertyName("comm")] public string Comment { get; set; } = string.Empty;
    [JsonPropertyName("t")] public DateTime? Time { get; set; }
    [JsonPropertyName("tagId")] public Guid? TagId { get; set; }
}
