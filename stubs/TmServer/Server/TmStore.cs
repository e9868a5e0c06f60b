// Stand-in for the TM server: the TM points (channels, RTUs, statuses, analogs, accums), users,
// events and value history it keeps, loaded from a seed file.

using System.Data;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TmServer;

public sealed class TmPoint
{
    public string Type = "status";
    public int Ch, Rtu, Point;
    public string Name = "";
    public double Value;
    public uint Flags;
    public string Unit = "";
    public int ClassId;
    public bool Telecontrol;
    public DateTime Time = DateTime.UtcNow;
    public readonly List<(DateTime Time, double Value, uint Flags)> History = [];
    public int NormalStatus = -1;
    public DateTime? EventsBlockedUntil;
    public JsonObject TechParams;
    public double Step = 1;
    public readonly List<TmAlarmDef> Alarms = [];
    public readonly List<(string Type, int Ch, int Rtu, int Point, double Value)> Conditions = [];

    public JsonObject ToJson() => new()
    {
        ["type"] = Type, ["ch"] = Ch, ["rtu"] = Rtu, ["point"] = Point, ["name"] = Name, ["value"] = Value,
        ["flags"] = Flags, ["unit"] = Unit, ["classId"] = ClassId, ["telecontrol"] = Telecontrol,
        ["time"] = new DateTimeOffset(Time).ToUnixTimeMilliseconds(),
        ["normal"] = NormalStatus, ["techParams"] = TechParams?.DeepClone(),
    };
}

/// <summary>
/// A setpoint of an analog: active while the value is above ("max") or below ("min") the threshold.
/// </summary>
public sealed class TmAlarmDef
{
    public int Id;
    public string Name = "";
    public string Kind = "max";
    public double Threshold;
    public int Importance;

    public bool IsActive(double value) => Kind == "min" ? value < Threshold : value > Threshold;
}

public sealed class TmUser
{
    public int Id;
    public string Name = "";
    public string Password = "";
    public uint Rights;
    public bool MustChangePassword;
    public string Group = "";
    /// <summary>How the configuration service lists the user: "*" own users, "." certificate users, "" OS users.</summary>
    public string Kind = "*";
}

public sealed class TmEventRecord
{
    public long Elix;
    public DateTime Time;
    public string Type = "";
    public int Ch, Rtu, Point;
    public string PointType = "";
    public string Text = "";
    public string State = "";
    public string User = "";
    public bool Acked;
    public DateTime? AckTime;
    public string AckUser = "";
    public int Importance;
    public int ClassId;

    public JsonObject ToJson() => new()
    {
        ["elix"] = Elix, ["time"] = new DateTimeOffset(Time).ToUnixTimeMilliseconds(), ["type"] = Type,
        ["pointType"] = PointType, ["ch"] = Ch, ["rtu"] = Rtu, ["point"] = Point, ["text"] = Text,
        ["state"] = State, ["user"] = User, ["acked"] = Acked, ["importance"] = Importance,
        ["ackTime"] = AckTime is { } t ? new DateTimeOffset(t).ToUnixTimeMilliseconds() : null, ["ackUser"] = AckUser,
        ["classId"] = ClassId,
    };
}

/// <summary>
/// The server's data; every member is used under the store's lock.
/// </summary>
public sealed class TmStore
{
    // Flag bits of TM values (as the Tm library's TmFlags numbers them).
    public const uint FlagUnreliable = 0x01;
    public const uint FlagManuallySet = 0x10;
    public const uint FlagAbnormal = 0x04;
    public const uint FlagUnacked = 0x80;
    public const uint FlagTelecontrolPresent = 0x2000;
    public const uint FlagAnalogRegulated = 0x1000;

    // User rights (as the Tm library's TmAccessRights numbers them).
    public const uint RightSetStatus = 0x02, RightSetAnalog = 0x04, RightAck = 0x08, RightTelecontrol = 0x10,
        RightFlags = 0x40, RightAdmin = 0x8000;

    public readonly object Lock = new();
    public string ServerName = "TMS";
    public string RbServerName = "RBS";
    public string ComputerName = Environment.MachineName;
    public uint TaskRights;
    public readonly HashSet<uint> Features = [];
    public string SqlUser = "", SqlPassword = "";
    public int SqlPort = 5432;
    public readonly Dictionary<int, string> Channels = [];
    public readonly Dictionary<(int, int), string> Rtus = [];
    public readonly Dictionary<(string, int, int, int), TmPoint> Points = [];
    public readonly List<TmUser> Users = [];
    public readonly List<TmEventRecord> Events = [];
    public readonly Dictionary<string, string> TaskConfigs = [];
    public readonly Dictionary<string, JsonArray> Classes = [];
    public JsonArray Retros = [];
    public JsonArray TechObjects = [];
    // the operating system's users and the extended user data the TM servers keep (fields, rights by byte)
    public JsonArray OsUsers = [];
    public JsonObject ExtendedRights = new();
    public string ComtradePath = "";

    public static TmStore Load(string seedPath)
    {
        var store = new TmStore();
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        store.ServerName = (string)seed["serverName"] ?? store.ServerName;
        store.RbServerName = (string)seed["rbServerName"] ?? store.RbServerName;
        store.TaskRights = ParseRights(seed["taskRights"]);
        foreach (var f in seed["features"]?.AsArray() ?? []) store.Features.Add((uint)f!);
        if (seed["sql"] is JsonObject sql)
        {
            store.SqlUser = (string)sql["user"] ?? "";
            store.SqlPassword = (string)sql["password"] ?? "";
            store.SqlPort = (int?)sql["port"] ?? 5432;
        }
        if (int.TryParse(Environment.GetEnvironmentVariable("PGPORT"), out var pgPort)) store.SqlPort = pgPort;

        foreach (var u in seed["users"]?.AsArray() ?? [])
        {
            store.Users.Add(new TmUser
            {
                Id = (int)u!["id"]!, Name = (string)u["name"]!, Password = (string)u["password"] ?? "",
                Rights = ParseRights(u["rights"]), MustChangePassword = (bool?)u["mustChangePassword"] ?? false,
                Group = (string)u["group"] ?? "",
            });
        }

        foreach (var c in seed["channels"]?.AsArray() ?? [])
        {
            var ch = (int)c!["ch"]!;
            store.Channels[ch] = (string)c["name"] ?? $"Канал {ch}";
            foreach (var r in c["rtus"]?.AsArray() ?? [])
            {
                var rtu = (int)r!["rtu"]!;
                store.Rtus[(ch, rtu)] = (string)r["name"] ?? $"КП {rtu}";
                foreach (var type in new[] { "status", "analog", "accum" })
                {
                    foreach (var p in r[type + "es"]?.AsArray() ?? r[type + "s"]?.AsArray() ?? [])
                    {
                        var point = new TmPoint
                        {
                            Type = type, Ch = ch, Rtu = rtu, Point = (int)p!["point"]!, Name = (string)p["name"] ?? "",
                            Value = (double?)p["value"] ?? 0, Flags = (uint?)p["flags"] ?? 0, Unit = (string)p["unit"] ?? "",
                            ClassId = (int?)p["classId"] ?? 0, Telecontrol = (bool?)p["telecontrol"] ?? false,
                        };
                        if (point.Telecontrol) point.Flags |= FlagTelecontrolPresent | (type == "analog" ? FlagAnalogRegulated : 0);
                        point.NormalStatus = (int?)p["normal"] ?? -1;
                        point.Step = (double?)p["step"] ?? 1;
                        point.TechParams = p["techParams"]?.DeepClone() as JsonObject;
                        foreach (var a in p["alarms"]?.AsArray() ?? [])
                        {
                            point.Alarms.Add(new TmAlarmDef
                            {
                                Id = (int)a!["id"]!, Name = (string)a["name"] ?? "", Kind = (string)a["kind"] ?? "max",
                                Threshold = (double)a["threshold"]!, Importance = (int?)a["importance"] ?? 0,
                            });
                        }
                        foreach (var k in p["conditions"]?.AsArray() ?? [])
                            point.Conditions.Add(((string)k!["type"] ?? "status", (int)k["ch"]!, (int)k["rtu"]!, (int)k["point"]!, (double)k["value"]!));
                        point.History.Add((point.Time, point.Value, point.Flags));
                        store.Points[(type, ch, rtu, point.Point)] = point;
                    }
                }
            }
        }

        foreach (var (key, value) in seed["taskConfigs"]?.AsObject() ?? [])
            store.TaskConfigs[key] = (string)value ?? "";
        foreach (var type in new[] { "status", "analog" })
            store.Classes[type] = seed[type + "Classes"]?.DeepClone() as JsonArray ?? [];
        store.Retros = seed["retros"]?.DeepClone() as JsonArray ?? [];
        store.TechObjects = seed["techObjects"]?.DeepClone() as JsonArray ?? [];
        store.OsUsers = seed["osUsers"]?.DeepClone() as JsonArray ?? [];
        store.ExtendedRights = seed["extendedRights"]?.DeepClone() as JsonObject ?? new();
        store.ComtradePath = (string)seed["comtradePath"] ?? "";
        if (store.ComtradePath.Length > 0 && !Path.IsPathRooted(store.ComtradePath))
            store.ComtradePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath))!, store.ComtradePath);
        return store;
    }

    private static uint ParseRights(JsonNode node)
    {
        uint rights = 0;
        foreach (var r in node?.AsArray() ?? [])
        {
            rights |= (string)r switch
            {
                "set" => RightSetStatus | RightSetAnalog,
                "ack" => RightAck,
                "telecontrol" => RightTelecontrol,
                "flags" => RightFlags,
                "admin" => RightAdmin,
                _ => 0,
            };
        }
        return rights | 0x01;
    }

    public TmPoint Find(string type, int ch, int rtu, int point) =>
        Points.TryGetValue((type, ch, rtu, point), out var p) ? p : null;

    /// <summary>
    /// The telecontrol conditions of a point (other points and the values they must have), each with
    /// whether the current value meets it.
    /// </summary>
    public List<(string Text, bool Met)> CheckConditions(TmPoint point) =>
        point.Conditions.Select(c => Find(c.Type, c.Ch, c.Rtu, c.Point) is { } other
                ? ($"{other.Name} = {(other.Type == "status" ? (c.Value != 0 ? "ВКЛ" : "ОТКЛ") : c.Value.ToString(CultureInfo.InvariantCulture))}",
                    other.Value == c.Value)
                : ($"Нет объекта {c.Type} #{c.Ch}:{c.Rtu}:{c.Point}", false))
            .ToList();

    /// <summary>
    /// Records one event of a change, with the next log position.
    /// </summary>
    public TmEventRecord AddEvent(string type, TmPoint point, string text, string state, string user)
    {
        var record = new TmEventRecord
        {
            Elix = Events.Count + 1, Time = DateTime.UtcNow, Type = type, Text = text, State = state, User = user,
            PointType = point?.Type ?? "", Ch = point?.Ch ?? 0, Rtu = point?.Rtu ?? 0, Point = point?.Point ?? 0, ClassId = point?.ClassId ?? 0,
        };
        Events.Add(record);
        return record;
    }

    /// <summary>
    /// Applies a new value: keeps its history and records the change event. Returns whether the value or flags changed.
    /// </summary>
    public bool Apply(TmPoint point, double value, uint flags, DateTime time, string eventType, string user)
    {
        var changed = point.Value != value || point.Flags != flags;
        var alarmsBefore = point.Alarms.Where(a => a.IsActive(point.Value)).ToList();
        var statusChanged = point.Type == "status" && point.Value != value;
        if (statusChanged) flags |= FlagUnacked;
        point.Value = value;
        point.Flags = flags;
        point.Time = time;
        point.History.Add((time, value, flags));
        if (changed && !(point.EventsBlockedUntil > DateTime.UtcNow))
        {
            var state = point.Type == "status" ? (value != 0 ? "ВКЛ" : "ОТКЛ")
                : value.ToString(System.Globalization.CultureInfo.InvariantCulture) + (point.Unit.Length > 0 ? " " + point.Unit : "");
            AddEvent(eventType, point, point.Name, state, user);
            // a setpoint that became active or inactive
            foreach (var alarm in point.Alarms.Where(a => a.IsActive(value) != alarmsBefore.Contains(a)))
                AddEvent("alarm", point, alarm.Name, alarm.IsActive(value) ? "Активна" : "Снята", user).Importance = alarm.Importance;
        }
        return changed;
    }

    /// <summary>
    /// A value of the past: kept in the history at its time, with a manual set event.
    /// </summary>
    public void AddBackdated(TmPoint point, double value, uint flags, DateTime time, string user)
    {
        var index = point.History.FindLastIndex(h => h.Time <= time) + 1;
        point.History.Insert(index, (time, value, flags));
        var state = point.Type == "status" ? (value != 0 ? "ВКЛ" : "ОТКЛ") : value.ToString(CultureInfo.InvariantCulture);
        AddEvent("set", point, point.Name, $"{state} ({time.ToLocalTime():dd.MM.yyyy HH:mm:ss})", user);
    }

    /// <summary>
    /// Computes an expression over point values: "#TC", "#TT", "#TI" addresses (status, analog,
    /// accum) with arithmetic. Throws InvalidOperationException when it cannot.
    /// </summary>
    public string Evaluate(string expression)
    {
        var text = Regex.Replace(expression, @"#T([CTI])(\d+):(\d+):(\d+)", m =>
        {
            var type = m.Groups[1].Value switch { "C" => "status", "T" => "analog", _ => "accum" };
            var point = Find(type, int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value))
                        ?? throw new InvalidOperationException($"Нет объекта {m.Value}");
            return point.Value.ToString(CultureInfo.InvariantCulture);
        });
        try
        {
            return Convert.ToDouble(new DataTable().Compute(text, null), CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is EvaluateException or SyntaxErrorException or InvalidCastException or FormatException)
        {
            throw new InvalidOperationException($"Ошибка выражения: {e.Message}");
        }
    }
}
