/*
 * Declares one interface whose callers pick the transport per call. Most methods end with a
 * PreferApi that defaults to Auto, so callers usually omit it. A block of default members accepts
 * the older DataApiPreference and forwards each call through ToPreferApi. Three further default
 * members take an address and text times, build the TmAnalog and TmAnalogRetroFilter, and forward
 * to the object-based history calls. Changes pushed by the server reach callers through four
 * events rather than return values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// The data API of one connection to the TM server: values, properties and classes of TM
  /// points, events, alerts, setpoints, history, telecontrol, flags, named sets and MQTT.
  /// Declared here with the members the programs call; the implementation lives beside the
  /// native layer.
  /// </summary>
  public interface IOikDataApi
  {
    /// <summary>
    /// The only property; every other member is either an event or a method returning a Task.
    /// </summary>
    ITmsApi TmsApi { get; }

    event EventHandler<MqttMessage> MqttMessageReceived;
    /// <summary>
    /// A plain EventHandler carries no data, so a handler that needs the acknowledged events has to
    /// read them again.
    /// </summary>
    event EventHandler TmEventsAcked;
    /// <summary>
    /// The only event besides MqttMessageReceived that carries its own argument type.
    /// </summary>
    event EventHandler<TmAlertEventArgs> TmAlertsChanged;
    event EventHandler UserInfoUpdated;

    // server
    Task<DateTime?> GetSystemTime(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The text form of the time. GetSystemTime returns DateTime?, so it can report no time as
    /// null.
    /// </summary>
    Task<string> GetSystemTimeString(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Returns a named tuple, so a caller can deconstruct it as var (host, server) = await ....
    /// </summary>
    Task<(string host, string server)> GetCurrentServerName();
    /// <summary>
    /// Like GetCurrentServerName, it takes no PreferApi argument.
    /// </summary>
    Task<(string userGroup, string assignedName)> GenerateTokenForExternalApp();

    // tree
    Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The tree calls narrow step by step: a channel id selects the RTUs, and a channel id plus RTU
    /// id select the points of one RTU.
    /// </summary>
    Task<IReadOnlyCollection<TmRtu>> GetTmTreeRtus(int channelId, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto);
    Task<string> GetChannelName(int channelId, PreferApi prefer = PreferApi.Auto);
    Task<string> GetRtuName(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// This family has channels, RTUs, statuses and analogs, but no accumulator call, unlike the
    /// GetTmTree family.
    /// </summary>
    Task<IReadOnlyCollection<TmChannel>> GetTmsChannels(PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmRtu>> GetTmsRtus(int channelId, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmStatus>> GetTmsStatuses(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAnalog>> GetTmsAnalogs(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto);

    // values
    Task<int> GetStatus(int ch, int rtu, int point, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Returns a plain Task, so whatever is read reaches the caller only through the object passed
    /// in.
    /// </summary>
    Task UpdateStatus(TmStatus status, PreferApi prefer = PreferApi.Auto);
    Task UpdateAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The list forms do the same for many points in one call.
    /// </summary>
    Task UpdateStatuses(IReadOnlyList<TmStatus> statuses, PreferApi prefer = PreferApi.Auto);
    Task UpdateAnalogs(IReadOnlyList<TmAnalog> analogs, PreferApi prefer = PreferApi.Auto);
    Task UpdateAccums(IReadOnlyList<TmAccum> accums, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The DateTime picks the past moment whose values are read, instead of the current ones.
    /// </summary>
    Task UpdateStatusesFromRetro(IReadOnlyList<TmStatus> statuses, DateTime time, PreferApi prefer = PreferApi.Auto);
    Task UpdateAnalogsFromRetro(IReadOnlyList<TmAnalog> analogs, DateTime time, PreferApi prefer = PreferApi.Auto);
    Task UpdateAccumsFromRetro(IReadOnlyList<TmAccum> accums, DateTime time, PreferApi prefer = PreferApi.Auto);

    // properties and classes
    Task UpdateTagPropertiesAndClassData(TmTag tag, PreferApi prefer = PreferApi.Auto);
    Task UpdateTagsPropertiesAndClassData(IEnumerable<TmTag> tags, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// These three take dictionaries keyed by int, whereas UpdateTagsPropertiesAndClassData takes
    /// any sequence of tags.
    /// </summary>
    Task UpdateStatusesPropertiesAndClassData(IReadOnlyDictionary<int, TmStatus> statuses, PreferApi prefer = PreferApi.Auto);
    Task UpdateAnalogsPropertiesAndClassData(IReadOnlyDictionary<int, TmAnalog> analogs, PreferApi prefer = PreferApi.Auto);
    Task UpdateAccumsPropertiesAndClassData(IReadOnlyDictionary<int, TmAccum> accums, PreferApi prefer = PreferApi.Auto);
    Task UpdateTechObjects(IReadOnlyCollection<TmTechObject> techObjects, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmClassStatus>> GetStatusesClasses(PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmClassAnalog>> GetAnalogsClasses(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Reads the status's normal as an int. The three calls after it set it on, set it off or clear
    /// it.
    /// </summary>
    Task<int> GetStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Auto);
    Task SetStatusNormalOn(TmStatus status, PreferApi prefer = PreferApi.Auto);
    Task SetStatusNormalOff(TmStatus status, PreferApi prefer = PreferApi.Auto);
    Task ClearStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The only call in this group that returns a bool.
    /// </summary>
    Task<bool> SetAnalogTechParameters(TmAnalog analog, TmAnalogTechParameters parameters, PreferApi prefer = PreferApi.Auto);

    // lookups
    Task<IReadOnlyCollection<TmStatus>> LookupStatuses(TmStatusFilter filter, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAnalog>> LookupAnalogs(TmAnalogFilter filter, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmStatus>> GetAbnormalStatuses(PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmStatus>> GetPresentAps(PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmStatus>> GetUnackedAps(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Takes the older DataApiPreference, defaulting to Default. No PreferApi overload exists, so a
    /// PreferApi value cannot be passed here.
    /// </summary>
    Task<bool> HasPresentAps(DataApiPreference preference = DataApiPreference.Default);
    Task<IReadOnlyCollection<TmAlarm>> GetPresentAlarms(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Like HasPresentAps, it takes only the older preference type.
    /// </summary>
    Task<bool> HasPresentAlarms(DataApiPreference preference = DataApiPreference.Default);
    Task<IReadOnlyCollection<TmAlarm>> GetAnalogAlarms(TmAnalog analog, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The new value is passed apart from the TmAlarmValue that names the setpoint.
    /// </summary>
    Task<bool> SetAlarmValue(TmAlarmValue alarm, float value, PreferApi prefer = PreferApi.Auto);

    // setting values
    Task<bool> SetStatus(int ch, int rtu, int point, int status, PreferApi prefer = PreferApi.Auto);
    Task<bool> SetAnalog(int ch, int rtu, int point, float value, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// alsoBlockManually defaults to false, so a call without it only switches the status.
    /// </summary>
    Task<bool> SwitchStatusManually(TmStatus status, bool alsoBlockManually = false, PreferApi prefer = PreferApi.Auto);
    Task<bool> SetAnalogManually(TmAnalog analog, float value, bool alsoBlockManually = false, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The backdated forms take the past time at which the value is set.
    /// </summary>
    Task<bool> SetStatusBackdateManually(TmStatus status, int value, DateTime time, PreferApi prefer = PreferApi.Auto);
    Task<bool> SetAnalogBackdateManually(TmAnalog analog, float value, DateTime time, PreferApi prefer = PreferApi.Auto);

    // flags
    Task SetTagFlags(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Each Set call has a Clear counterpart, and each pair also exists as an Explicitly variant.
    /// </summary>
    Task ClearTagFlags(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto);
    Task SetTagFlagsExplicitly(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto);
    Task ClearTagFlagsExplicitly(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto);

    // acknowledgement
    Task AckStatus(TmStatus status, PreferApi prefer = PreferApi.Auto);
    Task AckAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The only acknowledgement by address; the others take the status, the analog or the event
    /// object.
    /// </summary>
    Task AckTag(TmAddr tmAddr, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Bulk acknowledgement exists only for statuses and analogs.
    /// </summary>
    Task AckAllStatuses(PreferApi prefer = PreferApi.Auto);
    Task AckAllAnalogs(PreferApi prefer = PreferApi.Auto);
    Task<bool> AckEvent(TmEvent tmEvent, PreferApi prefer = PreferApi.Auto);
    Task<bool> AckEvents(IReadOnlyCollection<TmEvent> tmEvents, PreferApi prefer = PreferApi.Auto);

    // telecontrol
    Task<(bool isAllowed, IReadOnlyCollection<TmControlScriptCondition> conditions)> CheckTelecontrolScript(TmStatus status, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Returns a named tuple of isAllowed and the script conditions.
    /// </summary>
    Task<(bool isAllowed, IReadOnlyCollection<TmControlScriptCondition> conditions)> CheckTeleregulationScript(TmAnalog analog, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// explicitNewStatus names the target state directly.
    /// </summary>
    Task<TmTelecontrolResult> TelecontrolExplicitly(TmStatus status, int explicitNewStatus, PreferApi prefer = PreferApi.Auto);
    Task<TmTelecontrolResult> TeleregulateByStepUp(TmAnalog analog, PreferApi prefer = PreferApi.Auto);
    Task<TmTelecontrolResult> TeleregulateByStepDown(TmAnalog analog, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// TeleregulateByCode takes an int code, while TeleregulateByValue takes a float value.
    /// </summary>
    Task<TmTelecontrolResult> TeleregulateByCode(TmAnalog analog, int code, PreferApi prefer = PreferApi.Auto);
    Task<TmTelecontrolResult> TeleregulateByValue(TmAnalog analog, float value, PreferApi prefer = PreferApi.Auto);
    /// <summary>Gives the server the telecontrol password it asked for (TmTelecontrolResult.WrongPassword).</summary>
    Task InputTelecontrolPassword(string password);

    // events
    Task<TmEventElix> GetCurrentEventsElix(PreferApi prefer = PreferApi.Auto);
    Task<TmEventElix> GetRecentEventsElix(int minutes, int maxHours, TmEventTypes types, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Returns the events together with an elix, the same type this call takes as its starting
    /// point.
    /// </summary>
    Task<(IReadOnlyCollection<TmEvent> events, TmEventElix elix)> GetCurrentEvents(TmEventElix fromElix, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmEvent>> GetEventsArchive(TmEventFilter filter, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmUserAction>> GetUserActionsArchive(TmEventFilter filter, PreferApi prefer = PreferApi.Auto);
    Task UpdateAckedEventsIfAny(IReadOnlyList<TmEvent> events, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// endTime bounds the blocking. UnblockTagEvents lifts it earlier, and GetTagsWithBlockedEvents
    /// lists the tags still blocked.
    /// </summary>
    Task<bool> BlockTagEventsTemporarily(TmTag tag, DateTime endTime, PreferApi prefer = PreferApi.Auto);
    Task<bool> UnblockTagEvents(TmTag tag, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmTag>> GetTagsWithBlockedEvents(PreferApi prefer = PreferApi.Auto);

    // alerts
    Task<IReadOnlyCollection<TmAlert>> GetAlerts(PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAlert>> GetAlertsWithAnalogMicroSeries(PreferApi prefer = PreferApi.Auto);
    Task<bool> RemoveAlert(TmAlert alert, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Removes an alert by its raw byte id, for when the TmAlert object is not at hand.
    /// </summary>
    Task<bool> RemoveAlert(byte[] alertId, PreferApi prefer = PreferApi.Auto);

    // history
    /// <param name="needValues">The retro store to read (0: the default one).</param>
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetro(TmAnalog tag, TmAnalogRetroFilter filter, int needValues = 0, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Returns an array of collections for a list of analogs in one call.
    /// </summary>
    Task<IReadOnlyCollection<ITmAnalogRetro>[]> GetAnalogsMicroSeries(IReadOnlyList<TmAnalog> analogs, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveInstant(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveAverage(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveSlices(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Takes a TmType rather than a tag.
    /// </summary>
    Task<IReadOnlyCollection<TmRetroInfo>> GetRetrosInfo(TmType type, PreferApi prefer = PreferApi.Auto);

    // named sets
    Task CreateTmTagNamedSet(string name, TmType type, IEnumerable<TmTag> tags, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Deleting a set needs its type as well as its name.
    /// </summary>
    Task DeleteTmTagNamedSet(string name, TmType type, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Each point type has its own pair of reads: AllValues and UpdatedValues.
    /// </summary>
    Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetAllValues(string name, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetAllValues(string name, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetAllValues(string name, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetUpdatedValues(string name, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetUpdatedValues(string name, PreferApi prefer = PreferApi.Auto);
    Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetUpdatedValues(string name, PreferApi prefer = PreferApi.Auto);

    // oscillograms
    Task<IReadOnlyCollection<string>> GetComtradeDays(PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// The day strings from GetComtradeDays feed this call, and its file names feed
    /// DownloadComtradeFile.
    /// </summary>
    Task<IReadOnlyCollection<string>> GetComtradeFilesByDay(string day, PreferApi prefer = PreferApi.Auto);
    /// <summary>
    /// Downloads into localFolder and returns a bool.
    /// </summary>
    Task<bool> DownloadComtradeFile(string fileName, string localFolder, PreferApi prefer = PreferApi.Auto);

    // MQTT
    Task MqttSubscribe(MqttKnownTopic topic);
    Task MqttUnsubscribe(MqttKnownTopic topic);
    /// <summary>
    /// The byte[] and string overloads publish the same topic; neither takes a PreferApi.
    /// </summary>
    Task MqttPublish(MqttKnownTopic topic, byte[] payload);
    Task MqttPublish(MqttKnownTopic topic, string payload);
    /// <summary>
    /// The timeout is in seconds.
    /// </summary>
    Task<byte[]> MqttInvokeRpc(MqttKnownTopic topic, byte[] payload, int timeoutSeconds);

    // the history calls by address and text times, as the benchmark calls them
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetro(TmAddr addr, string timeStart, string timeEnd, int step) =>
      GetAnalogRetro(new TmAnalog(new TmAddr(TmType.Analog, addr.Ch, addr.Rtu, addr.Point)), new TmAnalogRetroFilter(timeStart, timeEnd, step));
    /// <summary>
    /// Rebuilds the tag as TmType.Analog whatever type addr had. For example, a status address
    /// 1:2:3 is read as analog 1:2:3. No step is passed here, so the two-argument filter
    /// constructor is used.
    /// </summary>
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveInstant(TmAddr addr, string timeStart, string timeEnd) =>
      GetImpulseArchiveInstant(new TmAnalog(new TmAddr(TmType.Analog, addr.Ch, addr.Rtu, addr.Point)), new TmAnalogRetroFilter(timeStart, timeEnd));
    /// <summary>
    /// The step goes into the filter together with the two text times, as in the GetAnalogRetro
    /// form above.
    /// </summary>
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveAverage(TmAddr addr, string timeStart, string timeEnd, int step) =>
      GetImpulseArchiveAverage(new TmAnalog(new TmAddr(TmType.Analog, addr.Ch, addr.Rtu, addr.Point)), new TmAnalogRetroFilter(timeStart, timeEnd, step));

    // the same calls under the older preference type
    Task<DateTime?> GetSystemTime(DataApiPreference preference) => GetSystemTime(preference.ToPreferApi());
    /// <summary>
    /// Each of these forwards to the same-named PreferApi member via ToPreferApi. A call with no
    /// preference argument binds to the PreferApi overload, the only one that can take zero
    /// arguments.
    /// </summary>
    Task<string> GetSystemTimeString(DataApiPreference preference) => GetSystemTimeString(preference.ToPreferApi());
    Task<IReadOnlyCollection<TmChannel>> GetTmsChannels(DataApiPreference preference) => GetTmsChannels(preference.ToPreferApi());
    Task<IReadOnlyCollection<TmRtu>> GetTmsRtus(int channelId, DataApiPreference preference) => GetTmsRtus(channelId, preference.ToPreferApi());
    /// <summary>
    /// As default interface members, these are reachable only through an IOikDataApi-typed
    /// reference. An implementing class may still provide its own version, which then takes
    /// precedence.
    /// </summary>
    Task UpdateStatus(TmStatus status, DataApiPreference preference) => UpdateStatus(status, preference.ToPreferApi());
    Task UpdateAnalog(TmAnalog analog, DataApiPreference preference) => UpdateAnalog(analog, preference.ToPreferApi());
    Task UpdateStatuses(IReadOnlyList<TmStatus> statuses, DataApiPreference preference) => UpdateStatuses(statuses, preference.ToPreferApi());
    Task UpdateAnalogs(IReadOnlyList<TmAnalog> analogs, DataApiPreference preference) => UpdateAnalogs(analogs, preference.ToPreferApi());
    Task UpdateTagPropertiesAndClassData(TmTag tag, DataApiPreference preference) => UpdateTagPropertiesAndClassData(tag, preference.ToPreferApi());
    /// <summary>
    /// Forwards the sequence unchanged; only the preference is converted.
    /// </summary>
    Task UpdateTagsPropertiesAndClassData(IEnumerable<TmTag> tags, DataApiPreference preference) => UpdateTagsPropertiesAndClassData(tags, preference.ToPreferApi());
  }
}
