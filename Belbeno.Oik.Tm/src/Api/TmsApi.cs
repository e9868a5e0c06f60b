/*
 * Carries out point reads, value updates, manual sets, telecontrol, acknowledgement, flag changes,
 * MQTT and expression evaluation on the TM server, each as a named JSON operation sent through
 * Tms.Native.Call. SetCid must come before any call, since every operation uses the stored
 * connection id. Reads build address lists with Addr or GetPoints, and SetValue and SetProperties
 * copy the reply fields onto the tags. Write operations go through TryCall, which turns a
 * TmNativeException into a false result after reporting its message.
 */
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// The TM server's data calls over one connection (SetCid): values, class data, commands, flags,
/// acknowledgement, MQTT.
/// </summary>
public partial class TmsApi : ITmsApi
{
    /// <summary>
    /// The connection id every operation and MQTT call is sent on; it stays 0 until SetCid runs.
    /// </summary>
    private int _cid;

    public void SetCid(int cid) => _cid = cid;

    /// <summary>
    /// An exception from the native call reaches the caller unless TryCall or GetExpressionResult
    /// catch it as TmNativeException.
    /// </summary>
    private JsonObject Call(string op, JsonObject args = null) => Tms.Native.Call(_cid, op, args);

    /// <summary>
    /// The call, false when the server refused it (reported by PrintError).
    /// </summary>
    private bool TryCall(string op, JsonObject args)
    {
        // Only TmNativeException is caught; any other exception still propagates out of TryCall.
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
    /// Any type other than Analog or Accum, including Unknown, is sent as "status".
    /// </summary>
    private static string TypeName(TmType type) => type switch
    {
        TmType.Analog => "analog",
        TmType.Accum => "accum",
        _ => "status",
    };

    /// <summary>
    /// The address object every per-point operation starts from; callers then add their own fields
    /// such as value, flags or filter.
    /// </summary>
    private static JsonObject Addr(TmType type, int ch, int rtu, int point) => new()
    {
        ["type"] = TypeName(type), ["ch"] = ch, ["rtu"] = rtu, ["point"] = point,
    };

    private static JsonObject Addr(TmAddr addr) => Addr(addr.Type, addr.Ch, addr.Rtu, addr.Point);

    /// <summary>
    /// The server's records of the points of one type, in the order of the tags (null where the point does not exist).
    /// </summary>
    private List<JsonObject> GetPoints<T>(IReadOnlyCollection<T> tags, TmType type) where T : TmTag
    {
        // Each tag becomes a [ch, rtu, point] triple, so one "get" call covers the whole batch.
        var addrs = new JsonArray();
        foreach (var tag in tags) addrs.Add(new JsonArray(tag.TmAddr.Ch, tag.TmAddr.Rtu, tag.TmAddr.Point));
        // An entry that is not a JSON object, such as a JSON null for a missing point, becomes
        // null through the as cast.
        return Call("get", new JsonObject { ["type"] = TypeName(type), ["addrs"] = addrs })["values"]!.AsArray()
            .Select(v => v as JsonObject).ToList();
    }

    private JsonObject GetPoint(TmType type, int ch, int rtu, int point)
    {
        var addrs = new JsonArray(new JsonArray(ch, rtu, point));
        // Makes the same "get" call with a one-element address list; a missing point gives null.
        return Call("get", new JsonObject { ["type"] = TypeName(type), ["addrs"] = addrs })["values"]![0] as JsonObject;
    }

    /// <summary>
    /// Throws when the node is null or not a number; the result is in the machine's local time.
    /// </summary>
    private static DateTime LocalTime(JsonNode unixMs) =>
        DateTimeOffset.FromUnixTimeMilliseconds(unixMs!.GetValue<long>()).LocalDateTime;

    private static void SetValue(TmTag tag, JsonObject point)
    {
        // A missing point only clears IsInit; the old value, flags and change time stay on the
        // tag.
        if (point == null)
        {
            tag.IsInit = false;
            return;
        }
        var value = point["value"]!.GetValue<double>();
        switch (tag)
        {
            case TmStatus status:
                // The value is converted to ushort, dropping any fraction; 2.0 gives status 2.
                status.Status = (ushort)value;
                break;
            case TmAnalog analog:
                analog.Value = (float)value;
                break;
            case TmAccum accum:
                accum.Value = (float)value;
                break;
        }
        // Flags and change time are set before IsInit, so a tag marked initialised has all three
        // fields from the same reply.
        tag.Flags = (TmFlags)point["flags"]!.GetValue<uint>();
        tag.ChangeTime = LocalTime(point["time"]);
        tag.IsInit = true;
    }

    private static void SetProperties(TmTag tag, JsonObject point)
    {
        // A missing point leaves name, class data and IsClassDataLoaded unchanged.
        if (point == null) return;
        tag.Name = point["name"]!.GetValue<string>();
        // The class id is narrowed to a byte.
        tag.ClassId = (byte)point["classId"]!.GetValue<int>();
        switch (tag)
        {
            // Only analogs and accumulators get a unit; a status keeps just name and class id.
            case TmAnalog analog:
                analog.Unit = point["unit"]!.GetValue<string>();
                break;
            case TmAccum accum:
                accum.Unit = point["unit"]!.GetValue<string>();
                break;
        }
        tag.IsClassDataLoaded = true;
    }

    /// <summary>
    /// The status of a point, -1 when it has none.
    /// </summary>
    public async Task<int> GetStatus(int ch, int rtu, int point)
        => await Task.Run(() => GetPoint(TmType.Status, ch, rtu, point)?["value"]?.GetValue<double>() is { } v ? (int)v : -1);

    /// <summary>
    /// The value of an analog, NaN when it has none.
    /// </summary>
    public async Task<float> GetAnalog(int ch, int rtu, int point)
        => await Task.Run(() => GetPoint(TmType.Analog, ch, rtu, point)?["value"]?.GetValue<double>() is { } v ? (float)v : float.NaN);

    /// <summary>
    /// Goes through the explicit form with its default arguments.
    /// </summary>
    public async Task UpdateStatuses(IReadOnlyCollection<TmStatus> statuses)
        => await UpdateStatusesExplicitly(statuses);

    /// <summary>
    /// One batched "get" for all statuses; see UpdateValues.
    /// </summary>
    public async Task UpdateStatusesExplicitly(IReadOnlyCollection<TmStatus> statuses, bool getRealTelemetry = false)
        => await Task.Run(() => UpdateValues(statuses, TmType.Status));

    public async Task UpdateAnalogsExplicitly(IReadOnlyCollection<TmAnalog> analogs, uint time = 0, int retroNum = 0,
        bool getRealTelemetry = false)
        => await Task.Run(() => UpdateValues(analogs, TmType.Analog));

    public async Task UpdateAccumsExplicitly(IReadOnlyCollection<TmAccum> accums, uint time = 0, bool getRealTelemetry = false)
        => await Task.Run(() => UpdateValues(accums, TmType.Accum));

    /// <summary>
    /// Wraps the single status in a one-element collection and takes the batch path.
    /// </summary>
    public async Task UpdateStatusExplicitly(TmStatus status, bool getRealTelemetry = false)
        => await UpdateStatusesExplicitly([status], getRealTelemetry);

    public async Task UpdateAnalogExplicitly(TmAnalog analog, uint time = 0, int retroNum = 0, bool getRealTelemetry = false)
        => await UpdateAnalogsExplicitly([analog], time, retroNum, getRealTelemetry);

    public async Task UpdateAccumExplicitly(TmAccum accum, uint time = 0, bool getRealTelemetry = false)
        => await UpdateAccumsExplicitly([accum], time, getRealTelemetry);

    private void UpdateValues<T>(IReadOnlyCollection<T> tags, TmType type) where T : TmTag
    {
        // Zip pairs tags with reply entries by position and stops at the shorter sequence, so the
        // server's entries must follow the order of the tags.
        foreach (var (tag, point) in tags.Zip(GetPoints(tags, type)))
            SetValue(tag, point);
    }

    /// <summary>
    /// Names and class data of the statuses.
    /// </summary>
    public async Task UpdateStatusesClassDataExplicitly(IReadOnlyCollection<TmStatus> statuses)
        => await Task.Run(() =>
        {
            // Makes the same batched read as UpdateValues, but copies only names and class data.
            foreach (var (tag, point) in statuses.Zip(GetPoints(statuses, TmType.Status)))
                SetProperties(tag, point);
        });

    /// <summary>
    /// Name, class data and current value of a tag.
    /// </summary>
    public async Task UpdateTagProperties(TmTag tag)
        => await Task.Run(() =>
        {
            // One "get" reply supplies both properties and value; a missing point leaves the
            // properties and only clears IsInit.
            var point = GetPoint(tag.Type, tag.TmAddr.Ch, tag.TmAddr.Rtu, tag.TmAddr.Point);
            SetProperties(tag, point);
            SetValue(tag, point);
        });

    /// <summary>
    /// Sends a manual "set" with the status as a number; false when the server refuses.
    /// </summary>
    public async Task<bool> SetStatus(int ch, int rtu, int point, int status)
        => await Task.Run(() => TryCall("set", Set(TmType.Status, ch, rtu, point, status)));

    public async Task<bool> SetAnalog(int ch, int rtu, int point, float value)
        => await Task.Run(() => TryCall("set", Set(TmType.Analog, ch, rtu, point, value)));

    /// <summary>
    /// Sets an analog by its raw code; the stand-in's analogs have no scale, so the code is the value.
    /// </summary>
    public async Task<bool> SetAnalogByCode(int ch, int rtu, int point, int code)
        => await Task.Run(() => TryCall("set", Set(TmType.Analog, ch, rtu, point, code)));

    public async Task<bool> SetAccum(int ch, int rtu, int point, float value)
        => await Task.Run(() => TryCall("set", Set(TmType.Accum, ch, rtu, point, value)));

    /// <summary>
    /// Shared argument builder for the set calls; every value, int or float, is sent as a double.
    /// </summary>
    private static JsonObject Set(TmType type, int ch, int rtu, int point, double value)
    {
        var args = Addr(type, ch, rtu, point);
        args["value"] = value;
        return args;
    }

    /// <summary>
    /// Telecontrol of a status; refused without the right or on a point without telecontrol.
    /// </summary>
    public async Task<TmTelecontrolResult> TelecontrolExplicitly(TmStatus status, int explicitNewStatus)
        => await Task.Run(() =>
        {
            // Success only means the server accepted the call; the reason for a refusal goes to
            // PrintError and the result is just Failure.
            var args = Addr(status.TmAddr);
            args["value"] = explicitNewStatus;
            return TryCall("telecontrol", args) ? TmTelecontrolResult.ControlSuccess : TmTelecontrolResult.Failure;
        });

    /// <summary>
    /// Acknowledges one point by its address alone.
    /// </summary>
    public async Task<bool> AckTag(TmAddr addr)
        => await Task.Run(() => TryCall("ack", Addr(addr)));

    public async Task<bool> SetTagFlags(TmTag tag, TmFlags flags)
        => await Task.Run(() => ChangeFlags(tag, flags, true));

    public async Task<bool> ClearTagFlags(TmTag tag, TmFlags flags)
        => await Task.Run(() => ChangeFlags(tag, flags, false));

    /// <summary>
    /// One "flags" call both sets and clears: "set" chooses which, and the flags go as their uint
    /// bit mask.
    /// </summary>
    private bool ChangeFlags(TmTag tag, TmFlags flags, bool set)
    {
        var args = Addr(tag.TmAddr);
        args["flags"] = (uint)flags;
        args["set"] = set;
        return TryCall("flags", args);
    }

    /// <summary>
    /// Subscription goes through Tms with this connection's id rather than through Call.
    /// </summary>
    public async Task<bool> MqttSubscribe(MqttKnownTopic topic)
        => await Task.Run(() => Tms.MqttSubscribe(_cid, topic));

    /// <summary>
    /// Known topics are published under the name GetTopicName gives.
    /// </summary>
    public async Task<bool> MqttPublish(MqttKnownTopic topic, byte[] payload)
        => await MqttPublish(topic.GetTopicName(), payload);

    public async Task<bool> MqttPublish(string topic, byte[] payload)
        => await Task.Run(() => Tms.MqttPublish(_cid, topic, payload));

    /// <summary>
    /// Value of a TM expression ("#TT1:2:3 * 2 + #TC1:2:1"), as text; an error text when it cannot be computed.
    /// </summary>
    public async Task<string> GetExpressionResult(string expression)
        => await Task.Run(() =>
        {
            try
            {
                // On a TmNativeException the message is returned in place of a value, so the same
                // string carries either the result or an error text.
                return Call("expression", new JsonObject { ["expression"] = expression })["value"]!.GetValue<string>();
            }
            catch (TmNativeException e)
            {
                return e.Message;
            }
        });
}
