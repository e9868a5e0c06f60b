/*
 * Reads the TM server's channel and RTU tree, its event archive and the history of point values,
 * and drives point tracing and telecontrol script checks, each through Call on the connection id
 * given to SetCid. Every public method runs its blocking server call inside Task.Run and turns the
 * JSON reply into model objects. Times go out as Unix milliseconds through UnixMs and come back as
 * local time through LocalTime. For events, a missing start is sent as 0, a missing end becomes a
 * day after now, and the reply is filtered again on the client with the filter's IsConform.
 * GetRetro serves all value-history methods, either returning raw changes or resampling them onto
 * a fixed step grid.
 */
using System.ComponentModel;
using System.Reflection;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// The TM server's tree, events, value history and traces.
/// </summary>
public partial class TmsApi
{
    /// <summary>
    /// Calls "tree" with no arguments; each item gives a channel number ("ch") and its name.
    /// </summary>
    public async Task<IReadOnlyCollection<TmChannel>> GetTmTreeChannels()
        => await Task.Run(() => Call("tree")["items"]!.AsArray()
            .Select(c => new TmChannel(c!["ch"]!.GetValue<int>(), c["name"]!.GetValue<string>()))
            .ToList());

    /// <summary>
    /// Makes the same "tree" call narrowed by "ch"; each item carries its own channel and RTU
    /// numbers.
    /// </summary>
    public async Task<IReadOnlyCollection<TmRtu>> GetTmTreeRtus(int channelId)
        => await Task.Run(() => Call("tree", new JsonObject { ["ch"] = channelId })["items"]!.AsArray()
            .Select(r => new TmRtu(r!["ch"]!.GetValue<int>(), r["rtu"]!.GetValue<int>(), r["name"]!.GetValue<string>()))
            .ToList());

    /// <summary>
    /// ToUniversalTime treats an Unspecified time as local, so Local and Unspecified inputs give
    /// the same instant; the result is milliseconds since the Unix epoch.
    /// </summary>
    private static long UnixMs(DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();

    /// <summary>
    /// The server's events of the filter's time span that match the filter.
    /// </summary>
    public async Task<IReadOnlyCollection<TmEvent>> GetEventsArchive(TmEventFilter filter)
        => await Task.Run(() => (IReadOnlyCollection<TmEvent>)Call("events", new JsonObject
            {
                ["start"] = filter.StartTime is { } start ? UnixMs(start) : 0,
                ["end"] = UnixMs(filter.EndTime ?? DateTime.Now.AddDays(1)),
            })["events"]!.AsArray()
            .Select(e => ToTmEvent(e!.AsObject()))
            .Where(filter.IsConform)
            .ToList());

    /// <summary>
    /// Every field read here with ! must be present in the record, or the conversion throws.
    /// </summary>
    internal static TmEvent ToTmEvent(JsonObject e)
    {
        // elix is the server's event index; it becomes the first part of the TmEventElix and, cut
        // to its low 32 bits, the event number.
        var elix = e["elix"]!.GetValue<long>();
        var time = LocalTime(e["time"]);
        // Unrecognised point types become TmType.Unknown, which later leaves the event without an
        // address.
        var pointType = e["pointType"]!.GetValue<string>() switch
        {
            "status" => TmType.Status,
            "analog" => TmType.Analog,
            "accum" => TmType.Accum,
            _ => TmType.Unknown,
        };
        // A manual "set" is split by the point type read above, so pointType must be computed
        // first; any other unrecognised kind falls back to TmEventTypes.TmEvents.
        var type = e["type"]!.GetValue<string>() switch
        {
            "status" => TmEventTypes.StatusChange,
            "control" => TmEventTypes.Control,
            "ack" => TmEventTypes.Acknowledge,
            "flags" => TmEventTypes.FlagsChange,
            "set" => pointType == TmType.Status ? TmEventTypes.ManualStatusSet : TmEventTypes.ManualAnalogSet,
            _ => TmEventTypes.TmEvents,
        };
        // Treats the local wall-clock time as if it were UTC, giving local seconds since the
        // epoch; for a local time of 00:00:05.250 on 1970-01-01 this is 5, and the second Elix
        // part below becomes (5 << 32) | (250 << 16).
        var localSeconds = (ulong)new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Utc)).ToUnixTimeSeconds();
        // ch, rtu and point are read only for a known point type; an Unknown event gets an empty
        // address string and a TMA of 0.
        var addr = pointType == TmType.Unknown
            ? null
            : new TmAddr(pointType, e["ch"]!.GetValue<int>(), e["rtu"]!.GetValue<int>(), e["point"]!.GetValue<int>());
        // TypeString takes the Description attribute of the enum member when it has one, else the
        // member's name.
        return new TmEvent
        {
            Elix = new TmEventElix((ulong)elix, (localSeconds << 32) | ((ulong)time.Millisecond << 16)),
            Num = (int)elix,
            Time = time,
            Type = type,
            TypeString = typeof(TmEventTypes).GetField(type.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? type.ToString(),
            Text = e["text"]!.GetValue<string>(),
            StateString = e["state"]!.GetValue<string>(),
            Username = e["user"]!.GetValue<string>(),
            TmAddrString = addr?.ToString() ?? string.Empty,
            TmAddrType = pointType,
            TmAddrTma = addr?.ToTma() ?? 0,
            IsAcked = e["acked"]!.GetValue<bool>(),
        };
    }

    /// <summary>
    /// The values a point had: every change in the span, or with a step the value in force at each step.
    /// </summary>
    private List<(DateTime Time, float Value, TmFlags Flags)> GetRetro(TmAddr addr, DateTime start, DateTime end, int stepSeconds)
    {
        var args = Addr(addr);
        args["start"] = UnixMs(start);
        args["end"] = UnixMs(end);
        var result = Call("retro", args);
        // Changes are kept in reply order; the stepping below assumes that order is ascending by
        // time.
        var changes = result["values"]!.AsArray()
            .Select(v => (Time: LocalTime(v!["time"]), Value: (float)v["value"]!.GetValue<double>(), Flags: (TmFlags)v["flags"]!.GetValue<uint>()))
            .ToList();
        // A step of zero or less means no resampling, so the raw changes are returned.
        if (stepSeconds <= 0) return changes;

        // current holds the latest known value; it starts from the optional "before" record, so a
        // point that last changed before start still has a value at the first step.
        var steps = new List<(DateTime, float, TmFlags)>();
        (DateTime Time, float Value, TmFlags Flags)? current = result["before"] is JsonObject b
            ? (LocalTime(b["time"]), (float)b["value"]!.GetValue<double>(), (TmFlags)b["flags"]!.GetValue<uint>())
            : null;
        // next indexes the first change not yet applied; since t only grows, the changes list is
        // walked once overall.
        var next = 0;
        // t runs from start to end inclusive; with start 10:00, end 10:02, a 60 s step, no
        // "before" record and one change at 10:00:30, 10:00 is skipped for lack of a value, and
        // 10:01 and 10:02 both get the change's value.
        for (var t = start; t <= end; t = t.AddSeconds(stepSeconds))
        {
            while (next < changes.Count && changes[next].Time <= t) current = changes[next++];
            // Steps before any known value are left out, so the result can be shorter than the
            // number of steps.
            if (current is { } c) steps.Add((t, c.Value, c.Flags));
        }
        return steps;
    }

    /// <summary>
    /// Each GetRetro entry becomes an analog retro with its float value, flags and time.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetro(TmAnalog analog, TmAnalogRetroFilter filter,
        int retroNum = 0)
        => await Task.Run(() => GetRetro(analog.TmAddr, filter.StartTime, filter.EndTime, filter.Step)
            .Select(r => (ITmAnalogRetro)new TmAnalogRetro(r.Value, r.Flags, r.Time)).ToList());

    /// <summary>
    /// Delegates to GetAnalogRetro with the same arguments.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetroEx(TmAnalog analog, TmAnalogRetroFilter filter,
        int retroNum = 0)
        => await GetAnalogRetro(analog, filter, retroNum);

    /// <summary>
    /// The float value from GetRetro is cut to an int status.
    /// </summary>
    public async Task<IReadOnlyCollection<TmStatusRetro>> GetStatusRetroEx(TmStatus status, TmStatusRetroFilter filter,
        int retroNum = 0)
        => await Task.Run(() => GetRetro(status.TmAddr, filter.StartTime, filter.EndTime, filter.Step)
            .Select(r => new TmStatusRetro((int)r.Value, r.Flags, r.Time)).ToList());

    /// <summary>
    /// The analog's value in force at a time; null when it had none yet.
    /// </summary>
    public async Task<ITmAnalogRetro> GetAnalogFromRetro(int ch, int rtu, int point, DateTime time, int retroNum = 0)
        => await Task.Run(() => GetRetro(new TmAddr(TmType.Analog, ch, rtu, point), time, time, 1)
            .Select(r => (ITmAnalogRetro)new TmAnalogRetro(r.Value, r.Flags, r.Time)).FirstOrDefault());

    /// <summary>
    /// Traces a point: its changes arrive on the connection's callback as "TR" datagrams ("type;text").
    /// </summary>
    public async Task StartTmAddrTracer(int ch, int rtu, int point, TmType type, TmTraceTypes filterType)
        => await Task.Run(() =>
        {
            // The trace filter goes as its integer enum value, and "on" true starts the trace.
            var args = Addr(type, ch, rtu, point);
            args["filter"] = (int)filterType;
            args["on"] = true;
            Call("trace", args);
        });

    public async Task StopTmAddrTracer(int ch, int rtu, int point, TmType type)
        => await Task.Run(() =>
        {
            // Stopping sends only the address and "on" false; no filter goes with it.
            var args = Addr(type, ch, rtu, point);
            args["on"] = false;
            Call("trace", args);
        });

    /// <summary>
    /// Lets the next telecontrol of this connection pass its script conditions.
    /// </summary>
    public async Task<bool> OverrideTelecontrolScript()
        => await Task.Run(() => TryCall("overridescript", null));

    /// <summary>
    /// Whether the telecontrol script conditions of the status are met for the new status, with the conditions.
    /// </summary>
    public async Task<(bool isConditionMet, IReadOnlyCollection<TmControlScriptCondition> conditions)>
        CheckTelecontrolScriptExplicitly(TmStatus status, int explicitNewStatus)
        => await Task.Run(() =>
        {
            // Sends the point's address with the intended new status; each returned condition
            // carries its text and whether it holds, and "met" is the overall verdict.
            var args = Addr(status.TmAddr);
            args["value"] = explicitNewStatus;
            var result = Call("checkscript", args);
            var conditions = result["conditions"]!.AsArray()
                .Select(c => new TmControlScriptCondition(c!["text"]!.GetValue<string>(), c["met"]!.GetValue<bool>()))
                .ToList();
            return (result["met"]!.GetValue<bool>(), (IReadOnlyCollection<TmControlScriptCondition>)conditions);
        });

    /// <summary>
    /// Cast expects TmTag.Create to give a TmStatus for TmType.Status; any other tag would make it
    /// throw InvalidCastException.
    /// </summary>
    public async Task<IReadOnlyCollection<TmStatus>> GetTmTreeStatuses(int channelId, int rtuId)
        => await Task.Run(() => GetTreePoints(TmType.Status, channelId, rtuId).Cast<TmStatus>().ToList());

    public async Task<IReadOnlyCollection<TmAnalog>> GetTmTreeAnalogs(int channelId, int rtuId)
        => await Task.Run(() => GetTreePoints(TmType.Analog, channelId, rtuId).Cast<TmAnalog>().ToList());

    public async Task<IReadOnlyCollection<TmAccum>> GetTmTreeAccums(int channelId, int rtuId)
        => await Task.Run(() => GetTreePoints(TmType.Accum, channelId, rtuId).Cast<TmAccum>().ToList());

    /// <summary>
    /// The points of one type of an RTU, with names, class data and values.
    /// </summary>
    private IEnumerable<TmTag> GetTreePoints(TmType type, int channelId, int rtuId)
    {
        // Adding the point type to the channel and RTU makes "tree" list points instead of RTUs;
        // each item includes the name, class data and current value.
        var args = new JsonObject { ["type"] = TypeName(type), ["ch"] = channelId, ["rtu"] = rtuId };
        // The method is an iterator, so this call runs only when the result is enumerated; the
        // callers do that with ToList inside Task.Run.
        foreach (var item in Call("tree", args)["items"]!.AsArray())
        {
            var point = item!.AsObject();
            // The address comes from the arguments plus the item's point number, so the tag always
            // has the requested type.
            var tag = TmTag.Create(type, channelId, rtuId, point["point"]!.GetValue<int>());
            // SetProperties and SetValue read the same item, so name, class data and value come
            // from one reply.
            SetProperties(tag, point);
            SetValue(tag, point);
            yield return tag;
        }
    }
}
