/*
 * Declares one asynchronous contract through which client code fetches settings, document and
 * scheme content, telemetry lists and event archives, and sends telemetry updates, control
 * commands, acknowledgements and placard changes. Every member returns a Task, so callers await
 * each operation. Reads carry their result inside the Task, while writes return a bare Task that
 * only completes or faults. Several reads pack more than one value into a tuple, some with element
 * names and some positional, so callers must go by position where names are missing. The contract
 * holds no state of its own and fixes no order of calls between its members.
 */
using System.Net.Http.Json;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Charts;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.ClientX.Models.Maps;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Reports;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Services;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

/// <summary>
/// Implementers must supply every member, including the two CheckControlScript overloads and the
/// three Ack overloads, which the compiler tells apart only by parameter types. Adding a member
/// without a body breaks every implementation and test double until they supply it too.
/// </summary>
public interface IOikHttpApi
{
    // App.razor
    Task<GlobalSettingsDto> GetGlobalSettings();

    // MainLayout.razor
    Task<UserSettingsDto> GetUserSettings();

    // Application.cs
    Task<List<SchemeCustomization>> GetSchemeCustomizations();

    // Application.cs
    Task<List<EventTag>> GetEventTags();

    // Application.cs
    Task<GridSettings> GetGridSettings();

    // Application.cs
    Task<AppConfig?> GetAppConfig();

    // Application.cs
    Task<(bool IsOnline, string Host)> GetServer();

    // Application.cs
    Task<DateTime?> GetServerTime();

    // MainLayout.razor
    Task<UserInfo?> GetUserInfo();

    // MainLayout.razor
    Task<List<PlacardEntity>> GetPlacards();

    // MainLayout.razor
    Task<List<TmPlacardType>> GetPlacardTypes();

    // AppBar.cs
    Task<List<TmAlert>> GetAlerts();

    // AppBar.cs
    Task<List<TmAlertDigest>> GetAlertsDigest();

    // DashboardProcess.razor
    Task<List<MapEntity>> GetMapsList();

    // DashboardProcess.razor
    Task<MapEntity> GetMap(int id);
    
    // DashboardImpulse
    Task<List<AnalogRetroPoint>> GetImpulseArchiveAverage(string analog, DateTime? startTime, DateTime? endTime, int step);

    // DashboardImpulse
    Task<List<AnalogRetroPoint>> GetImpulseArchiveInstant(string analog, DateTime? startTime, DateTime? endTime);

    // DashboardImpulse
    Task<List<AnalogRetroPoint>> GetImpulseArchiveSlices(string analog, DateTime? startTime, DateTime? endTime, int step);

    // DashboardEvents
    Task<(int, int, List<TmEventOrUserAction>)> GetEventsArchive(TmEventFilter filter);

    // DashboardEvents
    Task<List<TmAlarm>> GetTmAnalogAlarms(TmAnalog tmAnalog);

    // DevDocuments
    Task<List<DocumentEntity>> GetDocumentCatalog();

    // DevScheme.razor
    Task<(string, DocumentType, int?)> GetDocumentInfo(Guid id);

    // DevScheme.razor
    // DevDocuments
    Task<string> GetDocumentName(Guid id);

    // DevScheme.razor
    Task<(string, int, int?, bool, SchemeExtraInfo)> GetSchemeInfo(Guid id);

    // DevScheme.razor
    Task<byte[]> GetSchemeContent(Guid id);

    // DevScheme.razor
    // OpenSchemeForm.razor
    Task<List<TobBinding>> GetSchemeBindings(Guid id);

    // DevScheme.razor
    Task<List<TmPlacard>> GetSchemePlacards(Guid id, bool usesParentBindings);

    // DevScheme.razor
    Task<List<TmPlacard>> GetSchemePermittedGrounds(Guid id, bool usesParentBindings);


    /// <summary>
    /// Unlike the Guid-keyed scheme members around it, this one is keyed by a TmAddr and yields a
    /// list of DocumentEntity, so callers must handle an empty list as well as several matches.
    /// </summary>
    Task<List<DocumentEntity>> FindSchemesByTmAddr(TmAddr tmAddr); // OpenSchemeForm.razor
    /// <summary>
    /// Returns raw bytes, as GetSchemeContent, GetPdfContent, GetSvgContent and
    /// GetExcelDashboardContent do; turning them into anything usable is left to the caller.
    /// </summary>
    Task<byte[]> GetCimSchemeContent(Guid id); // OpenSchemeForm.razor
    /// <summary>
    /// Takes no argument, so the returned map is not tied to any one scheme id; keys and values are
    /// both plain strings whose format this contract leaves open.
    /// </summary>
    Task<Dictionary<string, string>> GetCimSchemeStyles();

    /// <summary>
    /// Keyed by Guid, so entries can be matched against the same kind of id the scheme members
    /// take; the string values are not interpreted by this contract.
    /// </summary>
    Task<Dictionary<Guid, string>> GetCimSchemeCustomElements();

    // OpenSchemeForm.razor
    Task<byte[]> GetPdfContent(Guid id);

    // OpenSchemeForm.razor
    Task<byte[]> GetSvgContent(Guid id);

    // OpenSchemeForm.razor
    Task<byte[]> GetExcelDashboardContent(Guid id);

    // NavDocumentTabItem.razor
    Task<(string, ReportSpecialty)> GetReportInfo(Guid id);

    // NavDocumentTabItem.razor
    // DevDocuments
    Task<List<DocumentEntity>> FindReportsBySpecialty(ReportSpecialty specialty);

    // DevScheme.razor
    Task<(string, bool)> GetDocumentCalcScript(Guid id);


    // SchemeChangesModal.razor
    Task UpdateModelInfo(List<Tob> tobs);

    // SchemeChangesModal.razor
    Task UpdateModelTopology(List<Tob> tobs);

    // SchemeChangesModal.razor
    Task<List<CimEquipmentTrace>> GetModelTopologyTrace(Tob tob, TmTopologyTraceType type);

    // SchemeChangesModal.razor
    Task UpdateModelEquipmentInfo(List<CimEquipmentInfo> equipment);

    // SchemeChangesModal.razor
    Task<List<CimTopologyStatus>> GetModelTopologyTerminalsStatus(Tob tob);

    // DevTmTagsEdit.razor
    Task<List<TmTagList>> GetTmTagLists();

    // DevTmTagsEdit.razor
    Task<(string Name, List<TmStatus> Statuses, List<TmAnalog> Analogs, List<TmAccum> Accums)> GetTmTagList(Guid id);

    // DevTmTagsEdit.razor
    Task<List<TmChannel>> GetTmChannels();

    // DevTmTagsEdit.razor
    Task<(string name, List<TmRtu> rtus)> GetTmRtus(int channelId);

    // DevTmTagsEdit.razor
    Task<(List<TmChannel> Channels, List<TmRtu> RTUs)> GetTmChannelsAndRtus();

    // DevTmTagsEdit.razor
    Task<(string ChannelName, string RtuName)> GetTmCategories(int channelId, int rtuId);

    // DevTmTagsEdit.razor
    Task<(string channelName, string rtuName, List<TmStatus> statuses)> GetTmStatuses(int channelId, int rtuId);

    // DevTmTagsEdit.razor
    Task<(string channelName, string rtuName, List<TmAnalog> analogs)> GetTmAnalogs(int channelId, int rtuId);

    // DevTmTagsEdit.razor
    Task<(string channelName, string rtuName, List<TmAccum> accums)> GetTmAccums(int channelId, int rtuId);

    // DevScheme.razor
    Task UpdateTelemetry(List<TmStatus>? statuses, List<TmAnalog>? analogs, List<TmAccum>? accums);

    // DevScheme.razor
    Task UpdateTelemetryValuesFromRetro(List<TmStatus>? statuses, List<TmAnalog>? analogs, List<TmAccum>? accums, DateTime time);

    // DevScheme.razor
    Task UpdateTelemetryInfo(List<TmStatus>? statuses, List<TmAnalog>? analogs, List<TmAccum>? accums);

    // DevScheme.razor
    Task UpdateStatusesInfo(List<TmStatus>? statuses);

    // DevScheme.razor
    Task UpdateAnalogsInfo(List<TmAnalog>? analogs);

    // DevScheme.razor
    Task UpdateTelemetryValues(List<TmStatus>? statuses, List<TmAnalog>? analogs, List<TmAccum>? accums);

    // DevScheme.razor
    Task UpdateStatusesValues(List<TmStatus>? statuses);

    // DevScheme.razor
    Task UpdateAnalogsValues(List<TmAnalog>? analogs);

    // DevScheme.razor
    Task CreateTmTagNamedSet(string name, TmType tmType, IReadOnlyCollection<TmTag> tmTags);

    // DevScheme.razor
    Task<(List<TmStatusRecord> Statuses, List<TmAnalogRecord> Analogs, List<TmAccumRecord> Accums)> GetTmTagsNamedSetsUpdatedValues(string nameStatuses, string nameAnalogs, string nameAccums);

    // DevScheme.razor
    Task<(List<TmStatusRecord> Statuses, List<TmAnalogRecord> Analogs, List<TmAccumRecord> Accums)> GetTmTagsNamedSetsAllValues(string nameStatuses, string nameAnalogs, string nameAccums);

    // DevScheme.razor
    Task DeleteTmTagNamedSet(string name, TmType tmType);

    // TmControlModal.razor
    Task<List<TmClassStatus>> GetTmStatusClasses();

    // TmControlModal.razor
    Task<List<TmClassAnalog>> GetTmAnalogClasses();

    // TmControlModal.razor
    Task<(List<TmStatus> Statuses, int TotalCount)> GetTmStatusLookup(TmLookupFilter filter);

    // TmControlModal.razor
    Task<(List<TmAnalog> Analogs, int TotalCount)> GetTmAnalogLookup(TmLookupFilter filter);

    /// <summary>
    /// Takes no filter or paging argument, unlike the two lookup members above that return a
    /// TotalCount beside their lists, so the whole result arrives in one list.
    /// </summary>
    Task<List<TmTag>> GetTmTagsWithBlockedEvents();

    // TmControlModal.razor
    Task<(bool IsScriptMet, List<TmControlScriptCondition> Conditions)> CheckControlScript(TmStatus tmStatus, TmControlCommand command);

    // TmControlModal.razor
    Task<(bool IsScriptMet, List<TmControlScriptCondition> Conditions)> CheckControlScript(TmAnalog tmAnalog);

    // TmControlModal.razor
    Task UploadTempFile(string filename, string content);

    // TmControlModal.razor
    Task InputTelecontrolPassword(string password);

    // TmControlModal.razor
    Task Telecontrol(TmStatus tmStatus, TmControlCommand command, bool overrideScript);

    // TmControlModal.razor
    Task TeleregulateByCode(TmAnalog tmAnalog, int code, bool overrideScript);

    // TmControlModal.razor
    Task TeleregulateByValue(TmAnalog tmAnalog, float value, bool overrideScript);

    // TmControlModal.razor
    Task TeleregulateByStepDown(TmAnalog tmAnalog, bool overrideScript);

    // TmControlModal.razor
    Task TeleregulateByStepUp(TmAnalog tmAnalog, bool overrideScript);

    // TmControlModal.razor
    Task SwitchStatusManually(TmStatus tmStatus, bool alsoBlockManually);

    // TmControlModal.razor
    Task SetStatusBackdateManually(TmStatus tmStatus, int status, DateTime time);

    // TmControlModal.razor
    Task SetNormalStatus(TmStatus tmStatus, TmCommandNormalStatus normalStatus);

    // TmControlModal.razor
    Task ToggleStatusFlags(TmStatus tmStatus, TmFlags flags, TmToggleFlagCommand command = TmToggleFlagCommand.Switch);

    // TmControlModal.razor
    Task ToggleAnalogFlags(TmAnalog tmAnalog, TmFlags flags, TmToggleFlagCommand command = TmToggleFlagCommand.Switch);

    // TmControlModal.razor
    Task SetAnalogManually(TmAnalog tmAnalog, float value, bool alsoBlockManually);

    // TmControlModal.razor
    Task SetAnalogBackdateManually(TmAnalog tmAnalog, float value, DateTime time);

    // TmControlModal.razor
    Task SetStatus(TmStatus tmStatus, int status);

    // TmControlModal.razor
    Task SetAnalog(TmAnalog tmAnalog, float value);

    // HmAlarmsModal.razor
    // DashboardEvents
    Task RemoveAlert(TmAlert alert);

    // DashboardEvents
    Task RemoveAlerts(List<TmAlert> tmAlerts);

    /// <summary>
    /// First of three Ack overloads; overload resolution picks this one for a TmAlert argument, the
    /// next for a TmTag and the last for a pair of status and analog lists.
    /// </summary>
    Task Ack(TmAlert alert);

    // DevScheme.razor
    // DashboardTrends.razor
    Task Ack(TmTag tmTag);

    /// <summary>
    /// Neither list is declared nullable, unlike the telemetry update members that accept
    /// List&lt;T&gt;? arguments. With nullable reference checks on, passing null for one kind draws
    /// a warning, and an empty list is the non-null way to leave that kind out.
    /// </summary>
    Task Ack(List<TmStatus> tmStatuses, List<TmAnalog> tmAnalogs);

    // AppBar.cs
    Task AckAll();

    // DevScheme.razor
    Task BlockTagEventsTemporarily(TmAddr addr, DateTime endBlockTime, string reason);

    // DevScheme.razor
    Task UnblockTagEvents(TmTag tag);

    /// <summary>
    /// Takes the same type id and nullable index pair that AddPlacard receives as type and index,
    /// so a caller can test a pair before passing it on.
    /// </summary>
    Task<bool> GetIsPlacardIndexTaken(int typeId, int? index);
    
    /// <summary>
    /// Starts from a Tob and an int type id, while UpdatePlacard, MovePlacard and RemovePlacard
    /// address a placard by Guid. This member returns a bare Task, so no Guid for the new placard
    /// comes back from this call.
    /// </summary>
    Task AddPlacard(Tob tob, int type, int? index, string comment, float scale, TmPlacardPosition position, string? equipmentName);

    /// <summary>
    /// Carries index, comment, scale, position and equipment name but no type parameter, so the
    /// type passed to AddPlacard cannot be changed through this member.
    /// </summary>
    Task UpdatePlacard(Guid id, int? index, string comment, float scale, TmPlacardPosition position, string? equipmentName);

    /// <summary>
    /// Both offsets are nullable int, so a caller can pass null for either axis; what null means is
    /// left to the implementation.
    /// </summary>
    Task MovePlacard(Guid id, int? offsetX, int? offsetY, string? equipmentName);

    /// <summary>
    /// equipmentName is nullable here as in AddPlacard, UpdatePlacard and MovePlacard, so every
    /// placard write carries it alongside the Tob or Guid.
    /// </summary>
    Task RemovePlacard(Guid id, string? equipmentName);

    /// <summary>
    /// Returns stored templates of type EventsFilterTemplate, which is distinct from the
    /// TmEventFilter that GetEventsArchive takes; this contract offers no conversion between the
    /// two.
    /// </summary>
    Task<List<EventsFilterTemplate>> GetEventsArchiveFilterTemplates();

    /// <summary>
    /// Only elix and comment are non-nullable; userActionId, eventTime, time and tagId may each be
    /// null. eventTime and time are two nullable DateTime parameters side by side, so swapping them
    /// in a positional call still compiles; named arguments keep them apart.
    /// </summary>
    Task SetEventNotes(TmEventElixDto elix, Guid? userActionId, DateTime? eventTime, string comment, DateTime? time, Guid? tagId);
}
