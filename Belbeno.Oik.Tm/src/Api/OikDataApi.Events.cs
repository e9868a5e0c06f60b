/*
 * Reads the server's event log by record position (elix) and tracks acknowledgements, and it
 * blocks or unblocks the events of single tags. It turns the "retro" history of a point into raw
 * changes, per-step slices or time-weighted per-step averages. Named sets of points are kept only
 * in memory and read on demand with change detection. A reader first gets a start position from
 * GetCurrentEventsElix or GetRecentEventsElix. It then calls GetCurrentEvents again and again,
 * each time passing the position that the last call returned. _namedSets is guarded by a lock on
 * itself, and each set's Last map is guarded by a lock on the set.
 */
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// Events of the server's log, blocked events, value history and named sets.
/// </summary>
public partial class OikDataApi
{
    /// <summary>
    /// Keyed by set name; creating a set under an existing name replaces it. Every access takes
    /// lock(_namedSets).
    /// </summary>
    private readonly Dictionary<string, NamedSet> _namedSets = new();

    /// <summary>
    /// Type and addresses are fixed at creation. Last starts empty and fills as NamedSetValues
    /// reads the set, under a lock on the set instance.
    /// </summary>
    private sealed class NamedSet(TmType type, List<TmAddr> addrs)
    {
        public TmType Type { get; } = type;
        public List<TmAddr> Addrs { get; } = addrs;

        /// <summary>Value and flags of each point as last handed out.</summary>
        public Dictionary<TmAddr, (double Value, uint Flags)> Last { get; } = new();
    }

    /// <summary>
    /// Starts from TmsApi.ToTmEvent and then fills the extra fields. A missing importance or
    /// classId gives 0, a missing ackUser gives an empty string and a missing ackTime gives null.
    /// Only the type "alarm" overrides Type; any other type keeps the value ToTmEvent set.
    /// </summary>
    private static TmEvent ToEvent(JsonObject e)
    {
        var ev = Api.TmsApi.ToTmEvent(e);
        ev.Importance = (int?)e["importance"] ?? 0;
        ev.AckTime = e["ackTime"] is JsonNode ackTime ? LocalTime(ackTime) : null;
        ev.AckUser = (string)e["ackUser"] ?? string.Empty;
        ev.TmClassId = (int?)e["classId"] ?? 0;
        if ((string)e["type"] == "alarm") ev.Type = TmEventTypes.Alarm;
        return ev;
    }

    /// <summary>
    /// Sends the "events" call with the given arguments and maps every item of the reply's "events"
    /// array. A reply without that array fails instead of giving an empty list.
    /// </summary>
    private List<TmEvent> Events(JsonObject args) =>
        Call("events", args)["events"]!.AsArray().Select(e => ToEvent(e!.AsObject())).ToList();

    /// <summary>
    /// Position of the last event of the log; (0, 0) for an empty log.
    /// </summary>
    public async Task<TmEventElix> GetCurrentEventsElix(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // The request asks only for records after the largest long, and only the reply's
            // "last" record number is used.
            var last = Call("events", new JsonObject { ["after"] = long.MaxValue })["last"]!.GetValue<long>();
            return ElixAt(last);
        });

    /// <summary>
    /// Fetches the single record numbered r through the "elixes" list to get its full position.
    /// When r is 0 or below, or the server returns no such record, the result is (0, 0).
    /// </summary>
    private TmEventElix ElixAt(long r) =>
        r > 0 ? Events(new JsonObject { ["elixes"] = new JsonArray(r) }).FirstOrDefault()?.Elix ?? new TmEventElix(0, 0)
            : new TmEventElix(0, 0);

    /// <summary>
    /// The position just before the events of the given types of the last minutes (at most maxHours back),
    /// so that GetCurrentEvents from it reads them.
    /// </summary>
    public async Task<TmEventElix> GetRecentEventsElix(int minutes, int maxHours, TmEventTypes types, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // The window is capped at maxHours. For example, minutes 90 with maxHours 1 starts the
            // search 60 minutes back.
            var now = DateTime.Now;
            var start = now.AddMinutes(-Math.Min(minutes, maxHours * 60));
            // The query end lies a minute past now. The first event whose type shares a bit with
            // the types mask is taken, in the order the server lists them.
            var first = Events(new JsonObject { ["start"] = UnixMs(start), ["end"] = UnixMs(now.AddMinutes(1)) })
                .FirstOrDefault(e => (e.Type & types) != 0);
            // With no matching event, the log's current end is returned, so reading from it yields
            // only later events.
            if (first == null)
                return ElixAt(Call("events", new JsonObject { ["after"] = long.MaxValue })["last"]!.GetValue<long>());
            // One record before the first match, so GetCurrentEvents, which reads after a
            // position, includes that match. For a first match at R 500 this is ElixAt(499). At R
            // 1 it is ElixAt(0), which gives (0, 0), and reading from that position returns the
            // whole log.
            return ElixAt((long)first.Elix.R - 1);
        });

    /// <summary>
    /// The events after a position, with the position of the last one (the given one when there are none).
    /// </summary>
    public async Task<(IReadOnlyCollection<TmEvent> events, TmEventElix elix)> GetCurrentEvents(TmEventElix fromElix, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // A null position is read as 0, which means every event after record 0.
            var events = Events(new JsonObject { ["after"] = (long)(fromElix?.R ?? 0) });
            // Passing the returned position back continues after the last event read. With no new
            // events the caller's own position comes back unchanged, even if it is null.
            return ((IReadOnlyCollection<TmEvent>)events, events.Count > 0 ? events[^1].Elix : fromElix);
        });

    /// <summary>
    /// Marks the events the server has acknowledged since.
    /// </summary>
    public async Task UpdateAckedEventsIfAny(IReadOnlyList<TmEvent> events, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // Only events that have a position and are not yet acked are asked about. When none
            // qualify, no server call is made.
            var elixes = new JsonArray();
            foreach (var e in events.Where(e => e?.Elix != null && !e.IsAcked)) elixes.Add((long)e.Elix.R);
            if (elixes.Count == 0) return;
            // The server's acked records are keyed by R. A reply holding the same R twice makes
            // ToDictionary throw.
            var acked = Events(new JsonObject { ["elixes"] = elixes }).Where(e => e.IsAcked).ToDictionary(e => e.Elix.R);
            // Each local event whose R the server reports as acked takes the server's ack time and
            // user.
            foreach (var e in events.Where(e => e?.Elix != null))
            {
                if (!acked.TryGetValue(e.Elix.R, out var server)) continue;
                e.IsAcked = true;
                e.AckTime = server.AckTime;
                e.AckUser = server.AckUser;
            }
        });

    /// <summary>
    /// Until endTime the server records no events of the tag's changes.
    /// </summary>
    public async Task<bool> BlockTagEventsTemporarily(TmTag tag, DateTime endTime, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            // The same "blockevents" call both blocks and unblocks. Sending the "until" time
            // blocks until then; UnblockTagEvents sends the address alone.
            var args = Addr(tag.TmAddr);
            args["until"] = UnixMs(endTime);
            return TryCall("blockevents", args);
        });

    public async Task<bool> UnblockTagEvents(TmTag tag, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => TryCall("blockevents", Addr(tag.TmAddr)));

    /// <summary>
    /// An item type of "analog" or "accum" selects that type; any other value is read as a status.
    /// </summary>
    public async Task<IReadOnlyCollection<TmTag>> GetTagsWithBlockedEvents(PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => Call("blocked")["items"]!.AsArray()
            .Select(p => ToTag((string)p!["type"] switch { "analog" => TmType.Analog, "accum" => TmType.Accum, _ => TmType.Status },
                p.AsObject(), new Dictionary<int, JsonObject>()))
            .ToList());

    // history

    /// <summary>
    /// The changes of a point within the span and the value in force at its start.
    /// </summary>
    private (List<(DateTime Time, float Value, TmFlags Flags)> Changes, (DateTime Time, float Value, TmFlags Flags)? Before)
        GetRetro(TmAddr addr, DateTime start, DateTime end)
    {
        // The span goes to the "retro" call as millisecond times, and the reply's "values" become
        // the changes inside the span. Values arrive as double and are narrowed to float.
        var args = Addr(addr);
        args["start"] = UnixMs(start);
        args["end"] = UnixMs(end);
        var result = Call("retro", args);
        var changes = result["values"]!.AsArray()
            .Select(v => (LocalTime(v!["time"]), (float)v["value"]!.GetValue<double>(), (TmFlags)v["flags"]!.GetValue<uint>()))
            .ToList();
        (DateTime, float, TmFlags)? before = result["before"] is JsonObject b
            ? (LocalTime(b["time"]), (float)b["value"]!.GetValue<double>(), (TmFlags)b["flags"]!.GetValue<uint>())
            : null;
        return (changes, before);
    }

    /// <summary>
    /// Hands the request straight to the server API.
    /// </summary>
    public Task<IReadOnlyCollection<ITmAnalogRetro>> GetAnalogRetro(TmAnalog analog, TmAnalogRetroFilter filter, int retroNum = 0, PreferApi prefer = PreferApi.Auto)
        => _tmsApi.GetAnalogRetro(analog, filter, retroNum);

    /// <summary>
    /// The last hour of each analog, a value a minute.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>[]> GetAnalogsMicroSeries(IReadOnlyList<TmAnalog> analogs, PreferApi prefer = PreferApi.Auto)
    {
        // The filter covers the hour ending now with a step of 60 seconds.
        var end = DateTime.Now;
        var filter = new TmAnalogRetroFilter(end.AddHours(-1), end, 60);
        var series = new IReadOnlyCollection<ITmAnalogRetro>[analogs.Count];
        // Analogs are fetched one after another, so series[i] belongs to analogs[i].
        // GetAlertsWithAnalogMicroSeries depends on this order.
        for (var i = 0; i < analogs.Count; i++)
            series[i] = await _tmsApi.GetAnalogRetro(analogs[i], filter);
        return series;
    }

    /// <summary>
    /// Every value the analog took within the span.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveInstant(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => GetRetro(analog.TmAddr, filter.StartTime, filter.EndTime).Changes
            .Select(c => (ITmAnalogRetro)new TmAnalogImpulseArchiveInstant { Time = c.Time, Value = c.Value, Flags = c.Flags })
            .ToList());

    /// <summary>
    /// The value in force at each step of the span.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveSlices(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            var (changes, before) = GetRetro(analog.TmAddr, filter.StartTime, filter.EndTime);
            var slices = new List<ITmAnalogRetro>();
            var current = before;
            var next = 0;
            // Walks from StartTime to EndTime inclusive, one step at a time, with a single cursor
            // over the changes, so the changes must be in time order. A change exactly at t counts
            // for that slice. For example, take start 10:00, end 10:02 and step 60, with a value
            // of 5 before the span and a change to 7 at 10:00:30. The slices are 10:00 = 5, 10:01
            // = 7 and 10:02 = 7.
            for (var t = filter.StartTime; t <= filter.EndTime; t = t.AddSeconds(Step(filter)))
            {
                while (next < changes.Count && changes[next].Time <= t) current = changes[next++];
                // While no value is known yet (no "before" and no change so far), no slice is
                // emitted.
                if (current is { } c) slices.Add(new TmAnalogImpulseArchiveInstant { Time = t, Value = c.Value, Flags = c.Flags });
            }
            return (IReadOnlyCollection<ITmAnalogRetro>)slices;
        });

    /// <summary>
    /// For each step of the span: the time-weighted average of the value, its minimum and maximum.
    /// </summary>
    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetImpulseArchiveAverage(TmAnalog analog, TmAnalogRetroFilter filter, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() =>
        {
            var (changes, before) = GetRetro(analog.TmAddr, filter.StartTime, filter.EndTime);
            var result = new List<ITmAnalogRetro>();
            var current = before;
            var next = 0;
            // Steps start before EndTime, and the last step is cut short at EndTime. For example,
            // 10:00 to 10:02:30 with step 60 gives steps at 10:00, 10:01 and 10:02, and the last
            // one ends at 10:02:30.
            for (var t = filter.StartTime; t < filter.EndTime; t = t.AddSeconds(Step(filter)))
            {
                var stepEnd = t.AddSeconds(Step(filter)) < filter.EndTime ? t.AddSeconds(Step(filter)) : filter.EndTime;
                while (next < changes.Count && changes[next].Time <= t) current = changes[next++];
                var samples = new List<(DateTime From, float Value, TmFlags Flags)>();
                // The value in force at t opens the step's samples; each change inside the step
                // adds a sample at its own time.
                if (current is { } c) samples.Add((t, c.Value, c.Flags));
                while (next < changes.Count && changes[next].Time < stepEnd)
                {
                    current = changes[next++];
                    samples.Add((current.Value.Time, current.Value.Value, current.Value.Flags));
                }
                // A step before any known value produces no entry. When only in-step changes
                // exist, the average covers just the time from the first change.
                if (samples.Count == 0) continue;
                double sum = 0, seconds = 0;
                for (var i = 0; i < samples.Count; i++)
                {
                    // Each sample lasts until the next sample starts, or until the step's end. For
                    // example, 5 from 10:00 and 7 from 10:00:15 in a step ending at 10:01 gives
                    // (5·15 + 7·45) / 60 = 6.5, with min 5 and max 7.
                    var length = ((i + 1 < samples.Count ? samples[i + 1].From : stepEnd) - samples[i].From).TotalSeconds;
                    sum += samples[i].Value * length;
                    seconds += length;
                }
                result.Add(new TmAnalogImpulseArchiveAverage
                {
                    Time = t,
                    AvgValue = seconds > 0 ? (float)(sum / seconds) : samples[^1].Value,
                    MinValue = samples.Min(s => s.Value),
                    MaxValue = samples.Max(s => s.Value),
                    Flags = samples.Aggregate(TmFlags.None, (f, s) => f | (s.Flags & TmFlags.Unreliable)),
                });
            }
            return (IReadOnlyCollection<ITmAnalogRetro>)result;
        });

    /// <summary>
    /// A step of 0 means a minute.
    /// </summary>
    private static int Step(TmAnalogRetroFilter filter) => filter.Step > 0 ? filter.Step : 60;

    /// <summary>
    /// The history stores of the server for a type of value.
    /// </summary>
    public async Task<IReadOnlyCollection<TmRetroInfo>> GetRetrosInfo(TmType type, PreferApi prefer = PreferApi.Auto)
        => await Task.Run(() => (IReadOnlyCollection<TmRetroInfo>)Call("retros")["items"]!.AsArray()
            .Select(r => r!.AsObject())
            .Where(r => (string)r["type"] == TypeName(type))
            .Select(r => new TmRetroInfo
            {
                Id = (int?)r["id"] ?? 0,
                Name = (string)r["name"] ?? string.Empty,
                Type = type,
                Description = (string)r["description"] ?? (string)r["name"] ?? string.Empty,
                Period = (uint?)r["period"] ?? 0,
                Capacity = (int?)r["capacity"] ?? 0,
            })
            .ToList());

    // named sets: the points a caller follows under one name

    public async Task CreateTmTagNamedSet(string name, TmType type, IEnumerable<TmTag> tags, PreferApi prefer = PreferApi.Auto)
    {
        // Captures the tags' addresses now. Replacing a set also drops its Last map, so the next
        // updated read reports every point.
        lock (_namedSets) _namedSets[name] = new NamedSet(type, tags.Select(t => t.TmAddr).ToList());
        await Task.CompletedTask;
    }

    public async Task DeleteTmTagNamedSet(string name, TmType type, PreferApi prefer = PreferApi.Auto)
    {
        // Removing an unknown name does nothing.
        lock (_namedSets) _namedSets.Remove(name);
        await Task.CompletedTask;
    }

    /// <summary>
    /// The All readers also refresh the set's Last map. An Updated read after an All read therefore
    /// reports only the changes since that All read.
    /// </summary>
    public async Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetAllValues(string name, PreferApi prefer = PreferApi.Auto)
        => (await NamedSetValues(name, false)).Select(p => new TmStatusRecord(p.Addr.ToTma(), (int)p.Value, p.Flags, TmS2Flags.None, p.Time)).ToList();

    public async Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetAllValues(string name, PreferApi prefer = PreferApi.Auto)
        => (await NamedSetValues(name, false)).Select(p => new TmAnalogRecord(p.Addr.ToTma(), (float)p.Value, p.Flags, p.Time)).ToList();

    /// <summary>
    /// Status values are cast to int. Accumulator records take 0 for their second value and
    /// TmS2Flags.None is used for statuses.
    /// </summary>
    public async Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetAllValues(string name, PreferApi prefer = PreferApi.Auto)
        => (await NamedSetValues(name, false)).Select(p => new TmAccumRecord(p.Addr.ToTma(), (float)p.Value, 0, p.Flags, p.Time)).ToList();

    public async Task<IReadOnlyCollection<TmStatusRecord>> GetTmStatusNamedSetUpdatedValues(string name, PreferApi prefer = PreferApi.Auto)
        => (await NamedSetValues(name, true)).Select(p => new TmStatusRecord(p.Addr.ToTma(), (int)p.Value, p.Flags, TmS2Flags.None, p.Time)).ToList();

    public async Task<IReadOnlyCollection<TmAnalogRecord>> GetTmAnalogNamedSetUpdatedValues(string name, PreferApi prefer = PreferApi.Auto)
        => (await NamedSetValues(name, true)).Select(p => new TmAnalogRecord(p.Addr.ToTma(), (float)p.Value, p.Flags, p.Time)).ToList();

    public async Task<IReadOnlyCollection<TmAccumRecord>> GetTmAccumNamedSetUpdatedValues(string name, PreferApi prefer = PreferApi.Auto)
        => (await NamedSetValues(name, true)).Select(p => new TmAccumRecord(p.Addr.ToTma(), (float)p.Value, 0, p.Flags, p.Time)).ToList();

    /// <summary>
    /// The values of a named set's points: all, or those changed since the set's last reading.
    /// </summary>
    private async Task<List<(TmAddr Addr, double Value, TmFlags Flags, DateTime? Time)>> NamedSetValues(string name, bool onlyUpdated)
        => await Task.Run(() =>
        {
            // An unknown name gives an empty list without a server call. The set reference is
            // taken under the dictionary lock, but the server call runs outside any lock.
            NamedSet set;
            lock (_namedSets)
            {
                if (!_namedSets.TryGetValue(name, out set)) return [];
            }
            var addrs = new JsonArray();
            foreach (var a in set.Addrs) addrs.Add(new JsonArray(a.Ch, a.Rtu, a.Point));
            var values = Call("get", new JsonObject { ["type"] = TypeName(set.Type), ["addrs"] = addrs })["values"]!.AsArray();
            var result = new List<(TmAddr, double, TmFlags, DateTime?)>();
            lock (set)
            {
                // Zip pairs addresses with reply values by position and stops at the shorter of
                // the two. A non-object entry is skipped and leaves Last untouched.
                foreach (var (addr, node) in set.Addrs.Zip(values))
                {
                    if (node is not JsonObject point) continue;
                    var current = (point["value"]!.GetValue<double>(), point["flags"]!.GetValue<uint>());
                    // A point counts as changed on its first reading, or when either its value or
                    // its raw flags differ from the last reading. Last is refreshed even when the
                    // point is not returned.
                    var changed = !set.Last.TryGetValue(addr, out var last) || last != current;
                    set.Last[addr] = current;
                    if (onlyUpdated && !changed) continue;
                    result.Add((addr, current.Item1, (TmFlags)current.Item2, LocalTime(point["time"])));
                }
            }
            return result;
        });
}
