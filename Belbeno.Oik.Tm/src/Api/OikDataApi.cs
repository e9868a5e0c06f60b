/*
 * Sends data requests to the server as named JSON operations over one connection, and copies each
 * reply into the tag objects the caller passed in, so those tags change in place. Tree channels
 * and RTUs, single statuses, per-tag acknowledgements and explicit telecontrol go through the
 * wrapped TmsApi instead. Blocking native calls run inside Task.Run. Incoming datagrams reach
 * TmCallback, which sorts them by their leading bytes into RPC replies, MQTT messages, alert
 * changes, event acknowledgements and configuration changes. The connection id stays 0 until
 * SetCid is called, and every request and subscription uses it. MqttInvokeRpc and the callback
 * share the table of pending replies.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// The data API of one connection to the TM server. Values, properties, commands, flags, events,
/// history and MQTT go to the server through the native layer; what the database holds (archives
/// of events and user actions, alerts) is read through the SQL connections of
/// SetCreateOikSqlConnection. The owner connects with TmCallback as the connection's callback and
/// hands the connection id to SetCid.
/// </summary>
[Export(typeof(OikDataApi))]
[PartCreationPolicy(CreationPolicy.Shared)]
public partial class OikDataApi : IOikDataApi
{
    /// <summary>
    /// Wrapped API that some methods forward to; SetCid passes the connection id to it as well.
    /// </summary>
    private readonly TmsApi _tmsApi = new();
    /// <summary>
    /// Pending RPC replies keyed by the subscription id of their response topic. MqttInvokeRpc adds
    /// an entry and always removes it in its finally block. OnTmCallback removes the entry when the
    /// reply arrives and completes the task with the payload.
    /// </summary>
    private readonly ConcurrentDictionary<uint, TaskCompletionSource<byte[]>> _rpcCalls = new();
    /// <summary>
    /// Zero until SetCid runs; SubscribeToAlerts treats zero as "no connection yet" and does
    /// nothing.
    /// </summary>
    private int _cid;
    /// <summary>
    /// Seed for RPC subscription ids; Interlocked.Increment returns the new value, so the first RPC
    /// gets 0x8000_0001.
    /// </summary>
    private uint _lastRpcId = 0x8000_0000;
    /// <summary>
    /// Factory for database connections, stored by SetCreateOikSqlConnection and used by the
    /// archive and alert readers.
    /// </summary>
    private Func<ICommonOikSqlConnection> _createSqlConnection;

    public OikDataApi()
    {
        // The callback is created once and kept in a get-only property, so every connection made
        // with it reaches this instance.
        TmCallback = OnTmCallback;
    }

    public ITmsApi TmsApi => _tmsApi;

    /// <summary>
    /// The callback to connect with: MQTT messages ("po"), acknowledged events ("ELA"), configuration changes ("CF").
    /// </summary>
    public TmNativeCallback TmCallback { get; }

    /// <summary>
    /// Each event starts with an empty delegate, so raising it needs no null check, and the
    /// delegate's invocation list always holds at least one entry.
    /// </summary>
    public event EventHandler<MqttMessage> MqttMessageReceived = delegate { };
    public event EventHandler TmEventsAcked = delegate { };
    /// <summary>
    /// Backing delegate for TmAlertsChanged. Its invocation list holds the empty delegate plus one
    /// entry per real handler, so a length of 1 means nobody is listening.
    /// </summary>
    private EventHandler<TmAlertEventArgs> _tmAlertsChanged = delegate { };

    /// <summary>
    /// The server's alert notices (MQTT topics TmAlertAdd, TmAlertRemove, TmAlertChange, subscribed
    /// with the first handler) and alerts removed through this API.
    /// </summary>
    public event EventHandler<TmAlertEventArgs> TmAlertsChanged
    {
        add
        {
            // Read before the handler is added: a length of 1 means only the empty delegate is
            // present, so this handler is the first real one and triggers the subscription.
            // Handlers added later do not subscribe again.
            var first = _tmAlertsChanged.GetInvocationList().Length == 1;
            _tmAlertsChanged += value;
            if (first) SubscribeToAlerts();
        }
        // Removing handlers leaves the alert topics subscribed.
        remove => _tmAlertsChanged -= value;
    }

    private void SubscribeToAlerts()
    {
        // Without a connection there is nothing to subscribe on; SetCid subscribes later if
        // handlers have been added by then.
        if (_cid == 0) return;
        try
        {
            // The first topic that fails stops the loop, and the remaining topics stay
            // unsubscribed; the error is only printed.
            foreach (var topic in AlertTopics) Tms.MqttSubscribe(_cid, topic);
        }
        catch (TmNativeException e)
        {
            Tms.PrintError(e.Message);
        }
    }

    /// <summary>
    /// The three topics whose notices OnTmCallback turns into TmAlertsChanged events.
    /// </summary>
    private static readonly MqttKnownTopic[] AlertTopics =
        [MqttKnownTopic.TmAlertAdd, MqttKnownTopic.TmAlertRemove, MqttKnownTopic.TmAlertChange];
    public event EventHandler UserInfoUpdated = delegate { };

    /// <summary>
    /// The connection of the calls; alert notices are subscribed on it when handlers are already there.
    /// </summary>
    public void SetCid(int cid)
    {
        // Stored before subscribing, because SubscribeToAlerts reads _cid and returns early while
        // it is 0.
        _cid = cid;
        _tmsApi.SetCid(cid);
        // A length above 1 means at least one real handler was added before the connection was
        // known, so its subscription was postponed until now.
        if (_tmAlertsChanged.GetInvocationList().Length > 1) SubscribeToAlerts();
    }

    public void SetCreateOikSqlConnection(Func<ICommonOikSqlConnection> createSqlConnection)
        => _createSqlConnection = createSqlConnection;

    /// <summary>
    /// Every operation goes through the current connection id. Failures surface as
    /// TmNativeException, which the public methods either let through or catch through TryCall.
    /// </summary>
    private JsonObject Call(string op, JsonObject args = null) => Tms.Native.Call(_cid, op, args);

    /// <summary>
    /// The call, false when the server refused it (reported by PrintError).
    /// </summary>
    private bool TryCall(string op, JsonObject args)
    {
        try
        {
            Call(op, args);
            return true;
        }
        catch (TmNativeException e)
        {
            Tms.PrintError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Runs on whatever thread the native layer calls from, so the handlers raised here run on that
    /// thread too.
    /// </summary>
    private void OnTmCallback(int size, nint buf, nint param)
    {
        // The span views native memory that is only valid during this call; ParseMqttDatagram
        // reads it before the method returns.
        var datagram = TmNativeUtil.IntPtrToByteSpan(buf, size);
        if (datagram is [(byte)'p', (byte)'o', ..])
        {
            var message = Tms.ParseMqttDatagram(datagram);
            // An RPC reply completes its waiting MqttInvokeRpc and is not raised as an ordinary
            // MQTT message. TryRemove makes sure a duplicate reply finds no entry.
            if (_rpcCalls.TryRemove(message.SubscriptionId, out var call))
            {
                call.TrySetResult(message.Payload);
                return;
            }
            // Every other MQTT message, alert notices included, goes to MqttMessageReceived first.
            MqttMessageReceived(this, message);
            // The subscription id is read as a known topic value. Only the three alert topics map
            // to a reason; any other id gives null and raises no alert event.
            var reason = (MqttKnownTopic)message.SubscriptionId switch
            {
                MqttKnownTopic.TmAlertAdd => TmAlertEventReason.Raise,
                MqttKnownTopic.TmAlertRemove => TmAlertEventReason.Remove,
                MqttKnownTopic.TmAlertChange => TmAlertEventReason.Change,
                _ => (TmAlertEventReason?)null,
            };
            if (reason != null)
                _tmAlertsChanged(this, new TmAlertEventArgs(reason.Value, AlertImportance(message.Payload)));
        }
        else if (datagram is [(byte)'E', (byte)'L', (byte)'A', ..])
        {
            // "ELA" datagrams carry no data here; listeners only learn that events were
            // acknowledged and must reload to see which ones.
            TmEventsAcked(this, EventArgs.Empty);
        }
        else if (datagram is [(byte)'C', (byte)'F', ..])
        {
            // "CF" datagrams become UserInfoUpdated without any parsing.
            UserInfoUpdated(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The importance (0..3) an alert notice carries as "Importance" in its JSON payload, as a flag.
    /// </summary>
    private static TmEventImportances AlertImportance(byte[] payload)
    {
        try
        {
            // Gives None when the payload is not a JSON object, has no Importance, or Importance
            // is not an integer. For example, {"Importance":2} becomes
            // TmEvent.ImportanceToFlag(2).
            return JsonNode.Parse(payload) is JsonObject o && o["Importance"] is JsonValue v && v.TryGetValue<int>(out var importance)
                ? TmEvent.ImportanceToFlag(importance)
                : TmEventImportances.None;
        }
        catch (System.Text.Json.JsonException)
        {
            // Malformed JSON also gives None, so a bad notice still raises the event instead of
            // throwing on the callback thread.
            return TmEventImportances.None;
        }
    }

    /// <summary>
    /// Retro types share the name of their live type. Every type other than analog and accum, retro
    /// ones included, is sent as "status".
    /// </summary>
    private static string TypeName(TmType type) => type switch
    {
        TmType.Analog or TmType.RetroAnalog => "analog",
        TmType.Accum or TmType.RetroAccum => "accum",
        _ => "status",
    };

    /// <summary>
    /// The address object shared by point operations; callers add operation arguments such as value
    /// or flags to the returned object.
    /// </summary>
    private static JsonObject Addr(TmAddr addr) => new()
    {
        ["type"] = TypeName(addr.Type), ["ch"] = addr.Ch, ["rtu"] = addr.Rtu, ["point"] = addr.Point,
    };

    /// <summary>
    /// ToUniversalTime treats an Unspecified Kind as local time, so an unmarked DateTime is read as
    /// local before its milliseconds since the Unix epoch are taken.
    /// </summary>
    private static long UnixMs(DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();

    /// <summary>
    /// The null-forgiving access throws when the reply has no time field. The result is converted
    /// to the machine's local time.
    /// </summary>
    private static DateTime LocalTime(JsonNode unixMs) =>
        DateTimeOffset.FromUnixTimeMilliseconds(unixMs!.GetValue<long>()).LocalDateTime;

    // server

    public async Task<DateTime?> GetSystemTime(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => Tms.GetSystemTime(_cid));

    public async Task<string> GetSystemTimeString(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => Tms.GetSystemTimeString(_cid));

    /// <summary>
    /// The computer and the name of the TM server of this connection.
    /// </summary>
    public async Task<(string host, string server)> GetCurrentServerName()
        => await Task.Run(() =>
        {
            // A refused call throws TmNativeException to the caller here, whereas
            // GenerateTokenForExternalApp below catches it.
            var info = Call("userinfo");
            return (info["computer"]!.GetValue<string>(), info["server"]!.GetValue<string>());
        });

    /// <summary>
    /// A login the server issues for an external application: the user's group and the name assigned to it.
    /// </summary>
    public async Task<(string userGroup, string assignedName)> GenerateTokenForExternalApp()
        => await Task.Run(() =>
        {
            try
            {
                var token = Call("token");
                return (token["group"]!.GetValue<string>(), token["name"]!.GetValue<string>());
            }
            catch (TmNativeException e)
            {
                Tms.PrintError(e.Message);
                // On refusal both parts are empty strings, so callers test for empty rather than
                // catch.
                return (string.Empty, string.Empty);
            }
        });

    // tree

    public Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels(PreferApi prefer = PreferApi.Auto)
        => _tmsApi.GetTmTreeChannels();

    public Task<IReadOnlyCollection<TmRtu>> GetTmTreeRtus(int channelId, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.GetTmTreeRtus(channelId);

    public async Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto)
        => await TreePoints<TmStatus>(TmType.Status, channelId, rtuId);

    public async Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto)
        => await TreePoints<TmAnalog>(TmType.Analog, channelId, rtuId);

    public async Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto)
        => await TreePoints<TmAccum>(TmType.Accum, channelId, rtuId);

    /// <summary>
    /// The points of one type of an RTU, with names, class data and values.
    /// </summary>
    private async Task<IReadOnlyCollection<T>> TreePoints<T>(TmType type, int channelId, int rtuId) where T : TmTag
    {
        // Class data is fetched first, because ToTag needs it to fill captions and precision while
        // the points are built.
        var classes = await ClassesOf(type);
        // The tree operation returns items that already hold properties and values; each one
        // becomes a fully filled tag of the requested type.
        return await Task.Run(() => Call("tree", new JsonObject { ["type"] = TypeName(type), ["ch"] = channelId, ["rtu"] = rtuId })
            ["items"]!.AsArray()
            .Select(p => (T)ToTag(type, p!.AsObject(), classes))
            .ToList());
    }

    public async Task<string> GetChannelName(int channelId, PreferApi prefer = PreferApi.Auto)
        => (await _tmsApi.GetTmTreeChannels()).FirstOrDefault(c => c.ChannelId == channelId)?.Name ?? string.Empty;

    public async Task<string> GetRtuName(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto)
        => (await _tmsApi.GetTmTreeRtus(channelId)).FirstOrDefault(r => r.RtuId == rtuId)?.Name ?? string.Empty;

    public Task<IReadOnlyCollection<TmChannel>> GetTmsChannels(PreferApi prefer = PreferApi.Auto)
        => GetTmTreeChannels(prefer);

    public Task<IReadOnlyCollection<TmRtu>> GetTmsRtus(int channelId, PreferApi prefer = PreferApi.Auto)
        => GetTmTreeRtus(channelId, prefer);

    public Task<IReadOnlyCollection<TmStatus>> GetTmsStatuses(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto)
        => GetTmTreeStatuses(channelId, rtuId, prefer);

    public Task<IReadOnlyCollection<TmAnalog>> GetTmsAnalogs(int channelId, int rtuId, PreferApi prefer = PreferApi.Auto)
        => GetTmTreeAnalogs(channelId, rtuId, prefer);

    // values

    public Task<int> GetStatus(int ch, int rtu, int point, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.GetStatus(ch, rtu, point);

    public Task UpdateStatus(TmStatus status, PreferApi prefer = PreferApi.Auto)
        => UpdateValues([status]);

    public Task UpdateAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Auto)
        => UpdateValues([analog]);

    public Task UpdateStatuses(IReadOnlyList<TmStatus> statuses, PreferApi prefer = PreferApi.Auto)
        => UpdateValues(statuses);

    public Task UpdateAnalogs(IReadOnlyList<TmAnalog> analogs, PreferApi prefer = PreferApi.Auto)
        => UpdateValues(analogs);

    public Task UpdateAccums(IReadOnlyList<TmAccum> accums, PreferApi prefer = PreferApi.Auto)
        => UpdateValues(accums);

    private async Task UpdateValues(IEnumerable<TmTag> tags)
        => await Task.Run(() =>
        {
            // One request per tag type fetches current values; tags the server lacks are marked
            // not initialised.
            foreach (var (tag, point) in GetPoints(tags))
                SetValue(tag, point);
        });

    /// <summary>
    /// The server's records of the tags' points (null where a point does not exist), one request per type.
    /// </summary>
    private List<(TmTag, JsonObject)> GetPoints(IEnumerable<TmTag> tags)
    {
        var result = new List<(TmTag, JsonObject)>();
        // Null tags are skipped. Grouping is by the type name sent, so Analog and RetroAnalog tags
        // go in one request, as do Status and every other type sent as "status".
        foreach (var group in tags.Where(t => t != null).GroupBy(t => TypeName(t.Type)))
        {
            var list = group.ToList();
            var addrs = new JsonArray();
            // Each address goes as a compact [ch, rtu, point] array rather than an Addr object.
            foreach (var tag in list) addrs.Add(new JsonArray(tag.TmAddr.Ch, tag.TmAddr.Rtu, tag.TmAddr.Point));
            var values = Call("get", new JsonObject { ["type"] = group.Key, ["addrs"] = addrs })["values"]!.AsArray();
            // Zip pairs tags with values by position, so the reply must list values in request
            // order. Entries that are not objects, such as JSON null, become null and later mark
            // their tag not initialised. If the reply is shorter, the extra tags are left out of
            // the result.
            result.AddRange(list.Zip(values.Select(v => v as JsonObject)));
        }
        return result;
    }

    private static void SetValue(TmTag tag, JsonObject point)
    {
        // A missing point leaves the old value and flags on the tag but marks it not initialised.
        if (point == null)
        {
            tag.IsInit = false;
            return;
        }
        // The value always arrives as a double and is narrowed per tag type. For example, 1.0
        // becomes status 1, and 230.5 becomes analog 230.5f.
        var value = point["value"]!.GetValue<double>();
        switch (tag)
        {
            case TmStatus status:
                status.Status = (ushort)value;
                break;
            case TmAnalog analog:
                analog.Value = (float)value;
                break;
            case TmAccum accum:
                accum.Value = (float)value;
                break;
        }
        // Flags replace the tag's flags entirely, rather than being merged with them.
        tag.Flags = (TmFlags)point["flags"]!.GetValue<uint>();
        tag.ChangeTime = LocalTime(point["time"]);
        tag.IsInit = true;
    }

    /// <summary>
    /// Name, class, normal position, tech parameters and the class captions of a point.
    /// </summary>
    private static void SetProperties(TmTag tag, JsonObject point, IReadOnlyDictionary<int, JsonObject> classes)
    {
        // A missing point leaves the properties as they were, and IsClassDataLoaded is not set.
        if (point == null) return;
        tag.Name = point["name"]!.GetValue<string>();
        var classId = point["classId"]!.GetValue<int>();
        // The class id is kept as a byte, while the unnarrowed value is used to look up the class.
        tag.ClassId = (byte)classId;
        tag.HasTmProvider = true;
        // An unknown class id leaves cls null, so the class-based captions and precision are
        // skipped and the tag keeps its current ones.
        classes.TryGetValue(classId, out var cls);
        switch (tag)
        {
            case TmStatus status:
                status.NormalStatus = (short)point["normal"]!.GetValue<int>();
                if (cls != null)
                {
                    // Missing on/off captions fall back to the defaults, while missing command
                    // captions keep the tag's current text.
                    status.CaptionOn = (string)cls["captionOn"] ?? TmStatus.DefaultCaptionOn;
                    status.CaptionOff = (string)cls["captionOff"] ?? TmStatus.DefaultCaptionOff;
                    status.CaptionCommandOn = (string)cls["captionCommandOn"] ?? status.CaptionCommandOn;
                    status.CaptionCommandOff = (string)cls["captionCommandOff"] ?? status.CaptionCommandOff;
                    var flagNames = cls["flagNames"]?.AsArray();
                    // ElementAtOrDefault gives null past the end of the array, so a class with two
                    // flag names clears flag names 3 and 4.
                    status.Flag1Name = (string)flagNames?.ElementAtOrDefault(0);
                    status.Flag2Name = (string)flagNames?.ElementAtOrDefault(1);
                    status.Flag3Name = (string)flagNames?.ElementAtOrDefault(2);
                    status.Flag4Name = (string)flagNames?.ElementAtOrDefault(3);
                }
                break;
            case TmAnalog analog:
                analog.Unit = point["unit"]!.GetValue<string>();
                // Teleregulation is either by value or none; the reply carries no other mode.
                analog.Teleregulation = point["telecontrol"]!.GetValue<bool>() ? TmTeleregulation.Value : TmTeleregulation.None;
                if (point["techParams"] is JsonObject tp) analog.TechParameters = ToTechParameters(tp);
                // Precision comes only from the class; without a class or a precision field the
                // analog keeps its current one.
                if (cls?["precision"] is JsonNode precision) analog.Precision = (byte)precision.GetValue<int>();
                break;
            case TmAccum accum:
                accum.Unit = point["unit"]!.GetValue<string>();
                break;
        }
        // Set for every existing point, even one whose class was not found.
        tag.IsClassDataLoaded = true;
    }

    private static TmTag ToTag(TmType type, JsonObject point, IReadOnlyDictionary<int, JsonObject> classes)
    {
        // The address comes from the point record itself, not from the request, so the tag matches
        // what the server reported.
        var tag = TmTag.Create(type, point["ch"]!.GetValue<int>(), point["rtu"]!.GetValue<int>(), point["point"]!.GetValue<int>());
        // Properties come before the value; both read the same record.
        SetProperties(tag, point, classes);
        SetValue(tag, point);
        return tag;
    }

    /// <summary>
    /// Missing min, max and nominal become 0, missing thresholds stay null, and missing booleans
    /// become false.
    /// </summary>
    private static TmAnalogTechParameters ToTechParameters(JsonObject tp) => new(
        (float?)tp["min"] ?? 0, (float?)tp["max"] ?? 0, (float?)tp["nominal"] ?? 0,
        (float?)tp["minAlarm"], (float?)tp["minWarning"], (float?)tp["maxWarning"], (float?)tp["maxAlarm"],
        (bool?)tp["hasAlarm"] ?? false, (bool?)tp["noTransmit"] ?? false);

    /// <summary>
    /// Null thresholds are written as JSON null rather than being left out, so the server receives
    /// every key.
    /// </summary>
    private static JsonObject FromTechParameters(TmAnalogTechParameters p) => new()
    {
        ["min"] = p.Min, ["max"] = p.Max, ["nominal"] = p.Nominal, ["minAlarm"] = p.MinAlarm,
        ["minWarning"] = p.MinWarning, ["maxWarning"] = p.MaxWarning, ["maxAlarm"] = p.MaxAlarm,
        ["hasAlarm"] = p.HasAlarm, ["noTransmit"] = p.NoTransmit,
    };

    public Task UpdateStatusesFromRetro(IReadOnlyList<TmStatus> statuses, DateTime time, PreferApi prefer = PreferApi.Auto)
        => UpdateFromRetro(statuses, time);

    public Task UpdateAnalogsFromRetro(IReadOnlyList<TmAnalog> analogs, DateTime time, PreferApi prefer = PreferApi.Auto)
        => UpdateFromRetro(analogs, time);

    public Task UpdateAccumsFromRetro(IReadOnlyList<TmAccum> accums, DateTime time, PreferApi prefer = PreferApi.Auto)
        => UpdateFromRetro(accums, time);

    /// <summary>
    /// The values in force at a time; a tag without a value then is not initialised.
    /// </summary>
    private async Task UpdateFromRetro(IEnumerable<TmTag> tags, DateTime time)
        => await Task.Run(() =>
        {
            // One GetRetro call per tag, with the same time as both bounds.
            foreach (var tag in tags)
            {
                var (changes, before) = GetRetro(tag.TmAddr, time, time);
                // The last change wins; without changes, the value in force before the time is
                // used, and it may be absent.
                var value = changes.Count > 0 ? changes[^1] : before;
                // No value at that time marks the tag not initialised, without touching its old
                // value or flags.
                if (value is not { } v)
                {
                    tag.IsInit = false;
                    continue;
                }
                switch (tag)
                {
                    case TmStatus status:
                        // Values are narrowed per tag type as in SetValue; a status takes the
                        // integer part.
                        status.Status = (ushort)v.Value;
                        break;
                    case TmAnalog analog:
                        analog.Value = v.Value;
                        break;
                    case TmAccum accum:
                        accum.Value = v.Value;
                        break;
                }
                tag.Flags = v.Flags;
                tag.ChangeTime = v.Time;
                tag.IsInit = true;
            }
        });

    // properties and classes

    public Task UpdateTagPropertiesAndClassData(TmTag tag, PreferApi prefer = PreferApi.Auto)
        => UpdatePropertiesAndClassData([tag]);

    public Task UpdateTagsPropertiesAndClassData(IEnumerable<TmTag> tags, PreferApi prefer = PreferApi.Auto)
        => UpdatePropertiesAndClassData(tags);

    public Task UpdateStatusesPropertiesAndClassData(IReadOnlyDictionary<int, TmStatus> statuses, PreferApi prefer = PreferApi.Auto)
        => UpdatePropertiesAndClassData(statuses.Values);

    public Task UpdateAnalogsPropertiesAndClassData(IReadOnlyDictionary<int, TmAnalog> analogs, PreferApi prefer = PreferApi.Auto)
        => UpdatePropertiesAndClassData(analogs.Values);

    public Task UpdateAccumsPropertiesAndClassData(IReadOnlyDictionary<int, TmAccum> accums, PreferApi prefer = PreferApi.Auto)
        => UpdatePropertiesAndClassData(accums.Values);

    private async Task UpdatePropertiesAndClassData(IEnumerable<TmTag> tags)
    {
        // The list is materialised once, because it is scanned twice for types and then sent again
        // to GetPoints.
        var list = tags.Where(t => t != null).ToList();
        // Each class table is requested only when the list holds a tag of that type; otherwise an
        // empty dictionary stands in.
        var statusClasses = list.Any(t => t.IsStatus) ? await ClassesOf(TmType.Status) : new Dictionary<int, JsonObject>();
        var analogClasses = list.Any(t => t.IsAnalog) ? await ClassesOf(TmType.Analog) : new Dictionary<int, JsonObject>();
        await Task.Run(() =>
        {
            foreach (var (tag, point) in GetPoints(list))
            {
                // Accums receive the analog table, but their branch in SetProperties reads no
                // class data.
                SetProperties(tag, point, tag.IsStatus ? statusClasses : analogClasses);
                SetValue(tag, point);
            }
        });
    }

    /// <summary>
    /// Only statuses and analogs have class tables; any other type gets an empty dictionary without
    /// a server call. ToDictionary throws if the reply repeats a class id.
    /// </summary>
    private async Task<IReadOnlyDictionary<int, JsonObject>> ClassesOf(TmType type)
        => type is TmType.Status or TmType.Analog
            ? await Task.Run(() => Call("classes", new JsonObject { ["type"] = TypeName(type) })["items"]!.AsArray()
                .Select(c => c!.AsObject()).ToDictionary(c => c["id"]!.GetValue<int>()))
            : new Dictionary<int, JsonObject>();

    /// <summary>
    /// Names and properties of the tech objects the server knows.
    /// </summary>
    public async Task UpdateTechObjects(IReadOnlyCollection<TmTechObject> techObjects, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // One request fetches every tech object, and each requested object is then matched
            // locally.
            var items = Call("techobjects")["items"]!.AsArray().Select(i => i!.AsObject()).ToList();
            foreach (var techObject in techObjects)
            {
                // The first item whose scheme, type and object numbers match is taken.
                var item = items.FirstOrDefault(i => techObject.IsAddrEqual(i["scheme"]!.GetValue<int>(),
                    i["type"]!.GetValue<int>(), i["object"]!.GetValue<int>()));
                if (item == null)
                {
                    // An unknown object is marked not initialised, and its old name and properties
                    // stay.
                    techObject.IsInit = false;
                    continue;
                }
                techObject.Name = (string)item["name"] ?? string.Empty;
                // Properties are cleared first, so keys the server no longer reports disappear.
                techObject.Properties.Clear();
                foreach (var (key, value) in item["properties"]?.AsObject() ?? [])
                    techObject.Properties[key] = value?.ToString() ?? string.Empty;
                techObject.IsInit = true;
            }
        });

    public async Task<IReadOnlyCollection<TmClassStatus>> GetStatusesClasses(PreferApi prefer = PreferApi.Auto)
        => (await ClassesOf(TmType.Status)).Values.Select(c => new TmClassStatus
        {
            Id = c["id"]!.GetValue<int>(),
            Name = (string)c["name"] ?? string.Empty,
            CaptionOn = (string)c["captionOn"] ?? TmStatus.DefaultCaptionOn,
            CaptionOff = (string)c["captionOff"] ?? TmStatus.DefaultCaptionOff,
            CaptionCommandOn = (string)c["captionCommandOn"] ?? "Включить",
            CaptionCommandOff = (string)c["captionCommandOff"] ?? "Отключить",
            CustomFlagNames = Enumerable.Range(0, 4).Select(i => (string)c["flagNames"]?.AsArray().ElementAtOrDefault(i)).ToArray(),
            IsGlobalAckAllowed = (bool?)c["globalAck"] ?? true,
        }).ToList();

    public async Task<IReadOnlyCollection<TmClassAnalog>> GetAnalogsClasses(PreferApi prefer = PreferApi.Auto)
        => (await ClassesOf(TmType.Analog)).Values
            .Select(c => new TmClassAnalog { Id = c["id"]!.GetValue<int>(), Name = (string)c["name"] ?? string.Empty })
            .ToList();

    /// <summary>
    /// The normal position of a status: 0, 1, or -1 when none is set.
    /// </summary>
    public async Task<int> GetStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // Reading the normal position also stores it on the passed status.
            var normal = Call("normal", Addr(status.TmAddr))["normal"]!.GetValue<int>();
            status.NormalStatus = (short)normal;
            return normal;
        });

    public Task SetStatusNormalOn(TmStatus status, PreferApi prefer = PreferApi.Auto) => SetStatusNormal(status, 1);

    public Task SetStatusNormalOff(TmStatus status, PreferApi prefer = PreferApi.Auto) => SetStatusNormal(status, 0);

    public Task ClearStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Auto) => SetStatusNormal(status, -1);

    private async Task SetStatusNormal(TmStatus status, int normal)
        => await Task.Run(() =>
        {
            var args = Addr(status.TmAddr);
            args["value"] = normal;
            // The local normal position changes only when the server accepts it; a refusal is
            // printed and ignored.
            if (TryCall("normal", args)) status.NormalStatus = (short)normal;
        });

    public async Task<bool> SetAnalogTechParameters(TmAnalog analog, TmAnalogTechParameters parameters, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            var args = Addr(analog.TmAddr);
            args["params"] = FromTechParameters(parameters);
            // On refusal the analog keeps its old parameters and false is returned.
            if (!TryCall("techparams", args)) return false;
            analog.TechParameters = parameters;
            return true;
        });

    // lookups

    /// <summary>
    /// Every point of a type, with properties and values.
    /// </summary>
    private async Task<List<T>> AllPoints<T>(TmType type) where T : TmTag
    {
        // Class data is loaded first so that every point comes back with captions and precision
        // filled in.
        var classes = await ClassesOf(type);
        // The whole point set of a type is fetched, and all filtering is done locally afterwards.
        return await Task.Run(() => Call("points", new JsonObject { ["type"] = TypeName(type) })["items"]!.AsArray()
            .Select(p => (T)ToTag(type, p!.AsObject(), classes))
            .ToList());
    }

    public async Task<IReadOnlyCollection<TmStatus>> LookupStatuses(TmStatusFilter filter, PreferApi prefer = PreferApi.Auto)
    {
        // One "now" for the whole list keeps the filter's age checks consistent across points.
        var now = DateTime.Now;
        return (await AllPoints<TmStatus>(TmType.Status)).Where(s => filter.IsConform(s, s.ChangeTime, now)).ToList();
    }

    public async Task<IReadOnlyCollection<TmAnalog>> LookupAnalogs(TmAnalogFilter filter, PreferApi prefer = PreferApi.Auto)
    {
        var now = DateTime.Now;
        return (await AllPoints<TmAnalog>(TmType.Analog)).Where(a => filter.IsConform(a, a.ChangeTime, now)).ToList();
    }

    public async Task<IReadOnlyCollection<TmStatus>> GetAbnormalStatuses(PreferApi prefer = PreferApi.Auto)
        => (await AllPoints<TmStatus>(TmType.Status)).Where(s => s.IsAbnormal).ToList();

    /// <summary>
    /// Alarm and warning signals (APS) that are on.
    /// </summary>
    public async Task<IReadOnlyCollection<TmStatus>> GetPresentAps(PreferApi prefer = PreferApi.Auto)
        => (await AllPoints<TmStatus>(TmType.Status)).Where(s => s.IsAps && s.IsOn).ToList();

    public async Task<IReadOnlyCollection<TmStatus>> GetUnackedAps(PreferApi prefer = PreferApi.Auto)
        => (await AllPoints<TmStatus>(TmType.Status)).Where(s => s.IsAps && s.IsUnacked).ToList();

    public async Task<bool> HasPresentAps(DataApiPreference preference = DataApiPreference.Default)
        => (await GetPresentAps(preference.ToPreferApi())).Count > 0;

    /// <summary>
    /// The active setpoints of all analogs.
    /// </summary>
    public async Task<IReadOnlyCollection<TmAlarm>> GetPresentAlarms(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => (IReadOnlyCollection<TmAlarm>)Call("alarms")["items"]!.AsArray()
            .Select(a => ToAlarm(a!.AsObject(), new TmAnalog(a["ch"]!.GetValue<int>(), a["rtu"]!.GetValue<int>(), a["point"]!.GetValue<int>())))
            .ToList());

    public async Task<bool> HasPresentAlarms(DataApiPreference preference = DataApiPreference.Default)
        => (await GetPresentAlarms(preference.ToPreferApi())).Count > 0;

    public async Task<IReadOnlyCollection<TmAlarm>> GetAnalogAlarms(TmAnalog analog, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => (IReadOnlyCollection<TmAlarm>)Call("alarms", Addr(analog.TmAddr))["items"]!.AsArray()
            .Select(a => ToAlarm(a!.AsObject(), analog))
            .ToList());

    private static TmAlarm ToAlarm(JsonObject a, TmAnalog analog)
    {
        // Read once, because both IsActive and the state name depend on it.
        var isActive = a["active"]!.GetValue<bool>();
        return new TmAlarmValue
        {
            Type = TmAlarmType.Value,
            Id = a["id"]!.GetValue<int>(),
            Name = a["name"]!.GetValue<string>(),
            Importance = a["importance"]!.GetValue<int>(),
            IsInUse = true,
            IsActive = isActive,
            CompareValue = (float)a["threshold"]!.GetValue<double>(),
            ThresholdName = a["kind"]!.GetValue<string>() == "min" ? "Меньше" : "Больше",
            StateName = isActive ? "Активна" : "Неактивна",
            TmAnalog = analog,
        };
    }

    public async Task<bool> SetAlarmValue(TmAlarmValue alarm, float value, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            var args = Addr(alarm.TmAnalog.TmAddr);
            args["alarm"] = alarm.Id;
            args["threshold"] = value;
            // The local threshold changes only after the server accepts the new one.
            if (!TryCall("setalarm", args)) return false;
            alarm.CompareValue = value;
            return true;
        });

    // setting values

    public Task<bool> SetStatus(int ch, int rtu, int point, int status, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.SetStatus(ch, rtu, point, status);

    public Task<bool> SetAnalog(int ch, int rtu, int point, float value, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.SetAnalog(ch, rtu, point, value);

    /// <summary>
    /// Sets the opposite of the status's current value by hand (flag "manually set"), and blocks it by hand if asked.
    /// </summary>
    public async Task<bool> SwitchStatusManually(TmStatus status, bool alsoBlockManually = false, PreferApi prefer = PreferApi.Auto)
    {
        // The status is refreshed first, so the opposite is computed from the server's current
        // value rather than a possibly stale local one.
        await UpdateStatus(status);
        // An on status is set to 0, and anything else to 1.
        return await SetManually(status, status.IsOn ? 0 : 1, alsoBlockManually, null);
    }

    public Task<bool> SetAnalogManually(TmAnalog analog, float value, bool alsoBlockManually = false, PreferApi prefer = PreferApi.Auto)
        => SetManually(analog, value, alsoBlockManually, null);

    public Task<bool> SetStatusBackdateManually(TmStatus status, int value, DateTime time, PreferApi prefer = PreferApi.Auto)
        => SetManually(status, value, false, time);

    public Task<bool> SetAnalogBackdateManually(TmAnalog analog, float value, DateTime time, PreferApi prefer = PreferApi.Auto)
        => SetManually(analog, value, false, time);

    private async Task<bool> SetManually(TmTag tag, double value, bool alsoBlockManually, DateTime? time)
        => await Task.Run(() =>
        {
            var args = Addr(tag.TmAddr);
            // Statuses and analogs share one numeric value field; a status value such as 1 is sent
            // as 1.0.
            args["value"] = value;
            args["manual"] = true;
            // Without a time the server applies its own timestamp; with one, the value is
            // backdated to that moment in milliseconds.
            if (time is { } t) args["time"] = UnixMs(t);
            if (!TryCall("set", args)) return false;
            // Blocking runs only after a successful set, and its result is not reflected in the
            // return value; a refused block is only printed.
            if (alsoBlockManually) ChangeFlags(tag, TmFlags.ManuallyBlocked, true);
            return true;
        });

    // flags

    public Task SetTagFlags(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto) => ChangeFlagsAsync(tag, flags, true);

    /// <summary>
    /// The "Explicitly" variants below do exactly the same as these.
    /// </summary>
    public Task ClearTagFlags(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto) => ChangeFlagsAsync(tag, flags, false);

    public Task SetTagFlagsExplicitly(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto) => ChangeFlagsAsync(tag, flags, true);

    public Task ClearTagFlagsExplicitly(TmTag tag, TmFlags flags, PreferApi prefer = PreferApi.Auto) => ChangeFlagsAsync(tag, flags, false);

    private async Task ChangeFlagsAsync(TmTag tag, TmFlags flags, bool set)
        => await Task.Run(() => ChangeFlags(tag, flags, set));

    private bool ChangeFlags(TmTag tag, TmFlags flags, bool set)
    {
        var args = Addr(tag.TmAddr);
        // The flag bits travel as an unsigned integer mask, and "set" chooses between adding and
        // removing them.
        args["flags"] = (uint)flags;
        args["set"] = set;
        if (!TryCall("flags", args)) return false;
        // The local flags are updated only after the server accepts the change. For example,
        // clearing Unacked from Unacked|ManuallyBlocked leaves ManuallyBlocked.
        tag.Flags = set ? tag.Flags | flags : tag.Flags & ~flags;
        return true;
    }

    // acknowledgement

    public async Task AckStatus(TmStatus status, PreferApi prefer = PreferApi.Auto)
    {
        // Unacked is cleared locally only when the acknowledgement succeeds.
        if (await _tmsApi.AckTag(status.TmAddr)) status.Flags &= ~TmFlags.Unacked;
    }

    public async Task AckAnalog(TmAnalog analog, PreferApi prefer = PreferApi.Auto)
    {
        if (await _tmsApi.AckTag(analog.TmAddr)) analog.Flags &= ~TmFlags.Unacked;
    }

    public Task AckTag(TmAddr tmAddr, PreferApi prefer = PreferApi.Auto) => _tmsApi.AckTag(tmAddr);

    public async Task AckAllStatuses(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => TryCall("ackall", new JsonObject { ["type"] = "status" }));

    public async Task AckAllAnalogs(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => TryCall("ackall", new JsonObject { ["type"] = "analog" }));

    public Task<bool> AckEvent(TmEvent tmEvent, PreferApi prefer = PreferApi.Auto) => AckEvents([tmEvent], prefer);

    public async Task<bool> AckEvents(IReadOnlyCollection<TmEvent> tmEvents, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            var elixes = new JsonArray();
            // Events without an Elix are left out of the request, so an empty or all-null list
            // still sends an empty array.
            foreach (var e in tmEvents.Where(e => e?.Elix != null)) elixes.Add((long)e.Elix.R);
            if (!TryCall("ackevents", new JsonObject { ["elixes"] = elixes })) return false;
            // On success, every event that had an Elix is marked acknowledged, and events without
            // one are left as they were.
            foreach (var e in tmEvents.Where(e => e?.Elix != null)) e.IsAcked = true;
            return true;
        });

    // telecontrol

    public Task<(bool isAllowed, IReadOnlyCollection<TmControlScriptCondition> conditions)> CheckTelecontrolScript(TmStatus status, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.CheckTelecontrolScriptExplicitly(status, status.IsOn ? 0 : 1);

    public async Task<(bool isAllowed, IReadOnlyCollection<TmControlScriptCondition> conditions)> CheckTeleregulationScript(TmAnalog analog, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // The result of the script as a whole and each condition's text and outcome come back
            // in one reply.
            var result = Call("checkscript", Addr(analog.TmAddr));
            var conditions = result["conditions"]!.AsArray()
                .Select(c => new TmControlScriptCondition(c!["text"]!.GetValue<string>(), c["met"]!.GetValue<bool>()))
                .ToList();
            return (result["met"]!.GetValue<bool>(), (IReadOnlyCollection<TmControlScriptCondition>)conditions);
        });

    public Task<TmTelecontrolResult> TelecontrolExplicitly(TmStatus status, int explicitNewStatus, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.TelecontrolExplicitly(status, explicitNewStatus);

    public Task<TmTelecontrolResult> TeleregulateByStepUp(TmAnalog analog, PreferApi prefer = PreferApi.Auto)
        => Teleregulate(analog, "up", 0);

    public Task<TmTelecontrolResult> TeleregulateByStepDown(TmAnalog analog, PreferApi prefer = PreferApi.Auto)
        => Teleregulate(analog, "down", 0);

    /// <summary>
    /// The stand-in's analogs have no scale: the code is the value.
    /// </summary>
    public Task<TmTelecontrolResult> TeleregulateByCode(TmAnalog analog, int code, PreferApi prefer = PreferApi.Auto)
        => Teleregulate(analog, "code", code);

    public Task<TmTelecontrolResult> TeleregulateByValue(TmAnalog analog, float value, PreferApi prefer = PreferApi.Auto)
        => Teleregulate(analog, "value", value);

    private async Task<TmTelecontrolResult> Teleregulate(TmAnalog analog, string command, double value)
        => await Task.Run(() =>
        {
            var args = Addr(analog.TmAddr);
            args["command"] = command;
            args["value"] = value;
            // Only success or failure is reported; a refused command is printed by TryCall.
            return TryCall("regulate", args) ? TmTelecontrolResult.ControlSuccess : TmTelecontrolResult.Failure;
        });

    public async Task InputTelecontrolPassword(string password)
        => await Task.Run(() => TryCall("tcpassword", new JsonObject { ["password"] = password }));

    // oscillograms

    public async Task<IReadOnlyCollection<string>> GetComtradeDays(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => (IReadOnlyCollection<string>)Call("comtrade")["items"]!.AsArray()
            .Select(n => n!.GetValue<string>()).ToList());

    public async Task<IReadOnlyCollection<string>> GetComtradeFilesByDay(string day, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => (IReadOnlyCollection<string>)Call("comtrade", new JsonObject { ["day"] = day })["items"]!.AsArray()
            .Select(n => n!.GetValue<string>()).ToList());

    /// <summary>
    /// Copies an oscillogram file of the server into the local folder.
    /// </summary>
    public async Task<bool> DownloadComtradeFile(string fileName, string localFolder, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            try
            {
                // The file arrives as Base64 text in one reply and is decoded into bytes in
                // memory.
                var content = Call("comtradefile", new JsonObject { ["name"] = fileName })["content"]!.GetValue<string>();
                Directory.CreateDirectory(localFolder);
                // Path.GetFileName drops any server folders, so the file lands directly in
                // localFolder, replacing a file of the same name.
                File.WriteAllBytes(Path.Combine(localFolder, Path.GetFileName(fileName)), Convert.FromBase64String(content));
                return true;
            }
            catch (Exception e) when (e is TmNativeException or IOException or UnauthorizedAccessException)
            {
                Tms.PrintError(e.Message);
                return false;
            }
        });

    // MQTT

    public async Task MqttSubscribe(MqttKnownTopic topic)
        => await Task.Run(() => Tms.MqttSubscribe(_cid, topic));

    public async Task MqttUnsubscribe(MqttKnownTopic topic)
        => await Task.Run(() => Tms.MqttUnsubscribe(_cid, topic.GetTopicName()));

    public async Task MqttPublish(MqttKnownTopic topic, byte[] payload)
        => await Task.Run(() => Tms.MqttPublish(_cid, topic.GetTopicName(), payload));

    public Task MqttPublish(MqttKnownTopic topic, string payload)
        => MqttPublish(topic, Encoding.UTF8.GetBytes(payload ?? string.Empty));

    /// <summary>
    /// Publishes a request with a response topic of its own and waits for the answer on it;
    /// TaskCanceledException when none comes in time.
    /// </summary>
    public async Task<byte[]> MqttInvokeRpc(MqttKnownTopic topic, byte[] payload, int timeoutSeconds)
    {
        // Interlocked makes the id unique across concurrent calls; it names the response topic and
        // is the subscription id the callback will see.
        var id = Interlocked.Increment(ref _lastRpcId);
        var responseTopic = $"oik/rpc/{Guid.NewGuid():N}/{id.ToString(CultureInfo.InvariantCulture)}";
        // Continuations run asynchronously, so completing the task from the native callback does
        // not run the awaiting code on that callback thread.
        var call = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before subscribing and publishing, so a reply that arrives at once finds its
        // entry.
        _rpcCalls[id] = call;
        try
        {
            await Task.Run(() =>
            {
                // The subscription comes before the publish; published first, a fast reply could
                // arrive before anyone listens.
                Tms.MqttSubscribe(_cid, responseTopic, id);
                Tms.MqttPublish(_cid, topic.GetTopicName(), payload, responseTopic);
            });
            // The timeout starts only after the request has been published.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
            // When the timeout fires, the task is cancelled, and awaiting it throws
            // TaskCanceledException. Disposing the registration stops a late timeout from touching
            // a completed call.
            await using (timeout.Token.Register(() => call.TrySetCanceled(timeout.Token)))
                return await call.Task;
        }
        finally
        {
            // Removing the entry drops a reply that comes after a timeout, and the callback then
            // treats it as an ordinary message.
            _rpcCalls.TryRemove(id, out _);
            await Task.Run(() =>
            {
                try
                {
                    // Native errors while unsubscribing are swallowed so they cannot replace the
                    // result or the cancellation.
                    Tms.MqttUnsubscribe(_cid, responseTopic);
                }
                catch (TmNativeException)
                {
                }
            });
        }
    }
}
