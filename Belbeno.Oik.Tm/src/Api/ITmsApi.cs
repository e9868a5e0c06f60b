/*
 * Declares the TM server's data calls, which are grouped by kind. Reads and refreshes of statuses,
 * analogs and accumulators come first, then tree navigation, point writes and telecontrol scripts.
 * After those come tag acknowledgement and flags, event and history archives, address tracing and
 * MQTT. Points are named either by channel, RTU and point numbers or by a TmAddr or tag object.
 * The bulk Update calls take collections of the point objects and return no value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// The TM server's data calls over one connection id (SetCid). Declared with the members the
  /// programs call; TmsApi implements it over the native layer.
  /// </summary>
  public interface ITmsApi
  {
    void SetCid(int cid);

    /// <summary>
    /// Single-point reads addressed by channel, RTU and point numbers.
    /// </summary>
    Task<int> GetStatus(int ch, int rtu, int point);
    Task<float> GetAnalog(int ch, int rtu, int point);
    Task UpdateStatuses(IReadOnlyCollection<TmStatus> statuses);
    /// <summary>
    /// The optional time, retroNum and getRealTelemetry arguments default to 0 or false, so a
    /// caller can leave them out.
    /// </summary>
    Task UpdateStatusesExplicitly(IReadOnlyCollection<TmStatus> statuses, bool getRealTelemetry = false);
    Task UpdateAnalogsExplicitly(IReadOnlyCollection<TmAnalog> analogs, uint time = 0, int retroNum = 0, bool getRealTelemetry = false);
    Task UpdateAccumsExplicitly(IReadOnlyCollection<TmAccum> accums, uint time = 0, bool getRealTelemetry = false);
    Task UpdateStatusExplicitly(TmStatus status, bool getRealTelemetry = false);
    Task UpdateAnalogExplicitly(TmAnalog analog, uint time = 0, int retroNum = 0, bool getRealTelemetry = false);
    Task UpdateAccumExplicitly(TmAccum accum, uint time = 0, bool getRealTelemetry = false);
    Task UpdateStatusesClassDataExplicitly(IReadOnlyCollection<TmStatus> statuses);
    Task UpdateTagProperties(TmTag tag);

    /// <summary>
    /// The tree is walked top down: the channels, then the RTUs of one channel id, then the points
    /// of one channel and RTU pair.
    /// </summary>
    Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels();
    Task<IReadOnlyCollection<TmRtu>> GetTmTreeRtus(int channelId);
    Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId);
    Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId);
    Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId);

    /// <summary>
    /// Each write reports its outcome as a bool instead of throwing.
    /// </summary>
    Task<bool> SetStatus(int ch, int rtu, int point, int status);
    Task<bool> SetAnalog(int ch, int rtu, int point, float value);
    Task<bool> SetAnalogByCode(int ch, int rtu, int point, int code);
    Task<bool> SetAccum(int ch, int rtu, int point, float value);

    /// <summary>
    /// The returned pair carries the same values as TmScriptCheckResult: whether the condition
    /// holds, and the conditions checked.
    /// </summary>
    Task<(bool isConditionMet, IReadOnlyCollection<TmControlScriptCondition> conditions)> CheckTelecontrolScriptExplicitly(TmStatus status, int explicitNewStatus);
    Task<bool> OverrideTelecontrolScript();
    Task<TmTelecontrolResult> TelecontrolExplicitly(TmStatus status, int explicitNewStatus);

    Task<bool> AckTag(TmAddr addr);
    Task<bool> SetTagFlags(TmTag tag, TmFlags flags);
    Task<bool> ClearTagFlags(TmTag tag, TmFlags flags);

    /// <summary>
    /// OikDataApi.GetEventsArchive forwards here when it does not read the database.
    /// </summary>
    Task<IReadOnlyCollection<TmEvent>> GetEventsArchive(TmEventFilter filter);
    Task<ITmAnalogRetro> GetAnalogFromRetro(int ch, int rtu, int point, DateTime time, int retroNum = 0);
    /// <summary>
    /// OikDataApi.GetAnalogRetro and GetAnalogsMicroSeries both forward to this call.
    /// </summary>
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetro(TmAnalog analog, TmAnalogRetroFilter filter, int retroNum = 0);
    Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetroEx(TmAnalog analog, TmAnalogRetroFilter filter, int retroNum = 0);
    Task<IReadOnlyCollection<TmStatusRetro>> GetStatusRetroEx(TmStatus status, TmStatusRetroFilter filter, int retroNum = 0);
    Task<string> GetExpressionResult(string expression);

    Task StartTmAddrTracer(int channel, int rtu, int point, TmType tmType, TmTraceTypes filterType);
    Task StopTmAddrTracer(int channel, int rtu, int point, TmType tmType);

    /// <summary>
    /// MqttPublish takes a topic either as a known topic value or as a raw topic string.
    /// </summary>
    Task<bool> MqttSubscribe(MqttKnownTopic topic);
    Task<bool> MqttPublish(MqttKnownTopic topic, byte[] payload);
    Task<bool> MqttPublish(string topic, byte[] payload);
  }
}
