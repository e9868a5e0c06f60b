// Stand-in for the TM server: accepts the native client library's connections on 127.0.0.1,
// answers their requests (line-delimited JSON over TCP), applies set / telecontrol / ack / flags,
// relays MQTT messages between connections by topic, pushes datagrams to the clients' callbacks,
// and refuses every licence request.

using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace TmServer;

public sealed partial class TmServerHost : IDisposable
{
    private readonly TcpListener _listener;
    private readonly List<Session> _sessions = [];
    private readonly CancellationTokenSource _cts = new();

    public TmStore Store { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public TmServerHost(TmStore store, int port)
    {
        Store = store;
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
        _listener.Start();
        new Thread(AcceptLoop) { IsBackground = true, Name = "tms-accept" }.Start();
    }

    private void AcceptLoop()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                var tcp = _listener.AcceptTcpClient();
                var session = new Session(this, tcp);
                lock (_sessions) _sessions.Add(session);
                new Thread(session.Run) { IsBackground = true, Name = "tms-session" }.Start();
            }
        }
        catch (Exception) when (_cts.IsCancellationRequested)
        {
        }
        catch (SocketException)
        {
        }
    }

    private List<Session> Sessions()
    {
        lock (_sessions) return _sessions.Where(s => s.IsLoggedIn).ToList();
    }

    private void Remove(Session session)
    {
        lock (_sessions) _sessions.Remove(session);
    }

    /// <summary>
    /// Asks the tasks of an application to stop (their stop event).
    /// </summary>
    public int StopTask(string application)
    {
        var sessions = Sessions().Where(s => string.Equals(s.Application, application, StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var s in sessions) s.Send(new JsonObject { ["stop"] = true });
        return sessions.Count;
    }

    /// <summary>
    /// After a point changed: status relays of the sessions that follow it, traces.
    /// </summary>
    private void OnPointChanged(TmPoint point)
    {
        foreach (var session in Sessions())
        {
            session.RelayIfFollowed(point);
            session.TraceIfFollowed(point);
            session.DeltaTraceIfFollowed(point);
        }
    }

    /// <summary>
    /// A datagram to every connection (e.g. "ELA": events were acknowledged).
    /// </summary>
    private void Broadcast(byte[] datagram)
    {
        foreach (var session in Sessions())
            session.Send(new JsonObject { ["push"] = Convert.ToBase64String(datagram) });
    }

    private void Publish(string topic, byte[] payload, string responseTopic, int userId)
    {
        foreach (var session in Sessions())
            session.DeliverIfSubscribed(topic, payload, responseTopic, userId);
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
        foreach (var s in Sessions()) s.Close();
    }

    private sealed partial class Session
    {
        private readonly TmServerHost _host;
        private readonly TcpClient _tcp;
        private readonly object _writeLock = new();
        private StreamWriter _writer;
        private TmUser _user;
        private uint _rights;
        private readonly Dictionary<string, uint> _subscriptions = [];
        private readonly List<(int Ch, int Rtu, int Point)> _relay = [];
        private readonly Dictionary<(string, int, int, int), int> _traces = [];
        private bool _scriptOverridden;

        public string Application { get; private set; } = "";
        public bool IsLoggedIn { get; private set; }

        public Session(TmServerHost host, TcpClient tcp)
        {
            _host = host;
            _tcp = tcp;
        }

        private TmStore Store => _host.Store;
        private string UserName => _user?.Name ?? Application;

        public void Run()
        {
            try
            {
                var stream = _tcp.GetStream();
                _writer = new StreamWriter(stream, new UTF8Encoding(false));
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (JsonNode.Parse(line) is not JsonObject request) continue;
                    JsonObject answer;
                    try
                    {
                        answer = new JsonObject { ["ok"] = true, ["result"] = Handle((string)request["op"], request) };
                    }
                    catch (Exception e) when (e is InvalidOperationException or UnauthorizedAccessException
                                                  or KeyNotFoundException or FormatException or NullReferenceException)
                    {
                        answer = new JsonObject { ["ok"] = false, ["error"] = e.Message };
                    }
                    answer["id"] = request["id"]?.DeepClone();
                    Send(answer);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                IsLoggedIn = false;
                _host.Remove(this);
                _tcp.Dispose();
            }
        }

        public void Send(JsonObject message)
        {
            lock (_writeLock)
            {
                try
                {
                    _writer.WriteLine(message.ToJsonString());
                    _writer.Flush();
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException)
                {
                }
            }
        }

        private void Push(byte[] datagram) => Send(new JsonObject { ["push"] = Convert.ToBase64String(datagram) });

        public void Close() => _tcp.Dispose();

        private void Require(uint right, string what)
        {
            if ((_rights & right) == 0)
                throw new UnauthorizedAccessException($"Нет прав: {what}");
        }

        /// <summary>
        /// Refuses a telecontrol whose conditions are not met, unless this connection overrode them for it.
        /// </summary>
        private void RequireConditions(TmPoint p)
        {
            var overridden = _scriptOverridden;
            _scriptOverridden = false;
            var unmet = Store.CheckConditions(p).Where(c => !c.Met).Select(c => c.Text).ToList();
            if (unmet.Count > 0 && !overridden)
                throw new InvalidOperationException($"Не выполнены условия ТУ: {string.Join("; ", unmet)}");
        }

        private TmPoint Point(JsonObject r, string type = null)
        {
            type ??= (string)r["type"] ?? "status";
            return Store.Find(type, (int)r["ch"]!, (int)r["rtu"]!, (int)r["point"]!)
                   ?? throw new KeyNotFoundException($"Нет объекта {type} #{r["ch"]}:{r["rtu"]}:{r["point"]}");
        }

        private JsonObject Handle(string op, JsonObject r)
        {
            if (op == "connect") return Connect(r);
            if (!IsLoggedIn) throw new InvalidOperationException("Соединение не установлено");
            var changed = new List<TmPoint>();
            var after = new List<Action>();
            JsonObject result;
            lock (Store.Lock)
            {
                result = HandleLocked(op, r, changed, after);
            }
            foreach (var p in changed) _host.OnPointChanged(p);
            foreach (var action in after) action();
            return result;
        }

        private JsonObject Connect(JsonObject r)
        {
            var user = (string)r["user"] ?? "";
            var password = (string)r["password"] ?? "";
            lock (Store.Lock)
            {
                if (user.Length == 0)
                {
                    // a task the server started: the task rights of the seed
                    _rights = Store.TaskRights;
                }
                else
                {
                    _user = Store.Users.FirstOrDefault(u => u.Name == user && u.Password == password)
                            ?? throw _host.LoginRefused(user);
                    _rights = _user.Rights;
                }
            }
            Application = (string)r["app"] ?? "";
            IsLoggedIn = true;
            _host.LoggedIn(this);
            return new JsonObject { ["userId"] = _user?.Id ?? 0, ["userName"] = UserName };
        }

        private JsonObject HandleLocked(string op, JsonObject r, List<TmPoint> changed, List<Action> after)
        {
            switch (op)
            {
                case "disconnect":
                    IsLoggedIn = false;
                    return new JsonObject();
                case "time":
                    return new JsonObject { ["utc"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                case "feature":
                    // on when the seed lists it
                    return new JsonObject { ["value"] = Store.Features.Contains((uint)r["feature"]!) ? 1 : 0 };
                case "computerinfo":
                    return new JsonObject
                    {
                        ["name"] = Store.ComputerName, ["acp"] = 1251, ["oemcp"] = 866,
                        ["uptime"] = (uint)Environment.TickCount64 / 1000, ["version"] = "stand-in",
                    };
                case "userinfo":
                    return new JsonObject
                    {
                        ["id"] = _user?.Id ?? 0, ["name"] = UserName, ["group"] = _user?.Group ?? "",
                        ["rights"] = _rights, ["computer"] = Store.ComputerName, ["server"] = Store.ServerName,
                    };
                case "username":
                    return new JsonObject
                    {
                        ["name"] = Store.Users.FirstOrDefault(u => u.Id == (int)r["userId"]!)?.Name ?? "",
                    };
                case "checkcredentials":
                    return new JsonObject
                    {
                        ["valid"] = Store.Users.Any(u => u.Name == (string)r["user"] && u.Password == (string)r["password"]),
                    };
                case "passwordstate":
                    return new JsonObject { ["mustChange"] = _user?.MustChangePassword ?? false };
                case "changepassword":
                {
                    var user = Store.Users.FirstOrDefault(u => u.Name == (string)r["user"])
                               ?? throw new KeyNotFoundException("Нет такого пользователя");
                    if (user != _user) Require(TmStore.RightAdmin, "смена пароля другого пользователя");
                    user.Password = (string)r["password"] ?? "";
                    user.MustChangePassword = false;
                    return new JsonObject();
                }
                case "sqlcredentials":
                    return new JsonObject
                    {
                        ["user"] = Store.SqlUser, ["password"] = Store.SqlPassword, ["port"] = Store.SqlPort,
                        ["rbServer"] = Store.RbServerName,
                    };
                case "taskconfig":
                {
                    var key = $"{r["app"]}:{r["index"]}";
                    if (!Store.TaskConfigs.TryGetValue(key, out var content))
                        throw new KeyNotFoundException($"Нет конфигурации {key}");
                    return new JsonObject { ["content"] = content };
                }
                case "tree":
                    return Tree(r);
                case "points":
                {
                    var list = new JsonArray();
                    foreach (var p in Store.Points.Values.Where(p => p.Type == (string)r["type"]).OrderBy(p => (p.Ch, p.Rtu, p.Point)))
                        list.Add(p.ToJson());
                    return new JsonObject { ["items"] = list };
                }
                case "get":
                {
                    var values = new JsonArray();
                    foreach (var a in r["addrs"]!.AsArray())
                    {
                        var p = Store.Find((string)r["type"], (int)a![0]!, (int)a[1]!, (int)a[2]!);
                        values.Add(p?.ToJson());
                    }
                    return new JsonObject { ["values"] = values };
                }
                case "set":
                {
                    var p = Point(r);
                    Require(p.Type == "status" ? TmStore.RightSetStatus : TmStore.RightSetAnalog, "установка значения");
                    var flags = p.Flags & ~TmStore.FlagUnreliable;
                    if ((bool?)r["manual"] == true) flags |= TmStore.FlagManuallySet;
                    if (r["time"] is JsonNode time)
                    {
                        // a value set back-dated goes into the history at its time; the current value stays
                        Store.AddBackdated(p, (double)r["value"]!, flags, DateTimeOffset.FromUnixTimeMilliseconds((long)time).UtcDateTime, UserName);
                        return new JsonObject();
                    }
                    if (Store.Apply(p, (double)r["value"]!, flags, DateTime.UtcNow, "set", UserName)) changed.Add(p);
                    return new JsonObject();
                }
                case "telecontrol":
                {
                    var p = Point(r, "status");
                    Require(TmStore.RightTelecontrol, "телеуправление");
                    if (!p.Telecontrol) throw new InvalidOperationException($"У объекта {p.Name} нет телеуправления");
                    RequireConditions(p);
                    Store.AddEvent("control", p, $"ТУ {p.Name}", (double)r["value"]! != 0 ? "ВКЛ" : "ОТКЛ", UserName);
                    if (Store.Apply(p, (double)r["value"]!, p.Flags, DateTime.UtcNow, "status", UserName)) changed.Add(p);
                    return new JsonObject();
                }
                case "ack":
                {
                    Require(TmStore.RightAck, "квитирование");
                    var p = Point(r);
                    if ((p.Flags & TmStore.FlagUnacked) != 0)
                    {
                        p.Flags &= ~TmStore.FlagUnacked;
                        Store.AddEvent("ack", p, p.Name, "квитировано", UserName);
                        changed.Add(p);
                        after.Add(() => _host.Broadcast("ELA"u8.ToArray()));
                    }
                    return new JsonObject();
                }
                case "flags":
                {
                    Require(TmStore.RightFlags, "изменение признаков");
                    var p = Point(r);
                    var flags = (uint)r["flags"]!;
                    var newFlags = (bool)r["set"]! ? p.Flags | flags : p.Flags & ~flags;
                    if (Store.Apply(p, p.Value, newFlags, DateTime.UtcNow, "flags", UserName)) changed.Add(p);
                    return new JsonObject();
                }
                case "timedvalues":
                    foreach (var v in r["values"]!.AsArray())
                    {
                        var p = Store.Find((string)v!["type"], (int)v["ch"]!, (int)v["rtu"]!, (int)v["point"]!);
                        if (p == null) continue;
                        var time = (long)v["time"]! is var ms && ms > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime : DateTime.UtcNow;
                        var flags = (bool)v["invalid"]! ? p.Flags | TmStore.FlagUnreliable : p.Flags & ~TmStore.FlagUnreliable;
                        if (Store.Apply(p, (double)v["value"]!, flags, time, p.Type, UserName)) changed.Add(p);
                    }
                    return new JsonObject();
                case "events":
                {
                    // by time span, after a log position ("after"), or by log positions ("elixes")
                    IEnumerable<TmEventRecord> events;
                    if (r["after"] != null)
                    {
                        events = Store.Events.Where(e => e.Elix > (long)r["after"]!);
                    }
                    else if (r["elixes"] is JsonArray elixes)
                    {
                        var set = elixes.Select(x => (long)x!).ToHashSet();
                        events = Store.Events.Where(e => set.Contains(e.Elix));
                    }
                    else
                    {
                        var start = DateTimeOffset.FromUnixTimeMilliseconds((long)r["start"]!).UtcDateTime;
                        var end = DateTimeOffset.FromUnixTimeMilliseconds((long)r["end"]!).UtcDateTime;
                        events = Store.Events.Where(e => e.Time >= start && e.Time <= end);
                    }
                    var list = new JsonArray();
                    foreach (var e in events) list.Add(e.ToJson());
                    return new JsonObject { ["events"] = list, ["last"] = Store.Events.Count };
                }
                case "ackevents":
                {
                    Require(TmStore.RightAck, "квитирование");
                    var set = r["elixes"]!.AsArray().Select(x => (long)x!).ToHashSet();
                    var acked = 0;
                    foreach (var e in Store.Events.Where(e => !e.Acked && set.Contains(e.Elix)))
                    {
                        e.Acked = true;
                        e.AckTime = DateTime.UtcNow;
                        e.AckUser = UserName;
                        acked++;
                    }
                    if (acked > 0) after.Add(() => _host.Broadcast("ELA"u8.ToArray()));
                    return new JsonObject { ["acked"] = acked };
                }
                case "ackall":
                {
                    Require(TmStore.RightAck, "квитирование");
                    var type = (string)r["type"] ?? "status";
                    foreach (var p in Store.Points.Values.Where(p => p.Type == type && (p.Flags & TmStore.FlagUnacked) != 0))
                    {
                        p.Flags &= ~TmStore.FlagUnacked;
                        Store.AddEvent("ack", p, p.Name, "квитировано", UserName);
                        changed.Add(p);
                    }
                    if (changed.Count > 0) after.Add(() => _host.Broadcast("ELA"u8.ToArray()));
                    return new JsonObject();
                }
                case "normal":
                {
                    var p = Point(r, "status");
                    if (r["value"] != null)
                    {
                        Require(TmStore.RightFlags, "изменение нормального положения");
                        p.NormalStatus = (int)r["value"]!;
                        var abnormal = p.NormalStatus >= 0 && p.Value != p.NormalStatus;
                        var flags = abnormal ? p.Flags | TmStore.FlagAbnormal : p.Flags & ~TmStore.FlagAbnormal;
                        if (Store.Apply(p, p.Value, flags, DateTime.UtcNow, "flags", UserName)) changed.Add(p);
                    }
                    return new JsonObject { ["normal"] = p.NormalStatus };
                }
                case "blockevents":
                {
                    Require(TmStore.RightFlags, "блокировка событий");
                    var p = Point(r);
                    p.EventsBlockedUntil = r["until"] is JsonNode until
                        ? DateTimeOffset.FromUnixTimeMilliseconds((long)until).UtcDateTime
                        : null;
                    return new JsonObject();
                }
                case "blocked":
                {
                    var list = new JsonArray();
                    foreach (var p in Store.Points.Values.Where(p => p.EventsBlockedUntil > DateTime.UtcNow)) list.Add(p.ToJson());
                    return new JsonObject { ["items"] = list };
                }
                case "techparams":
                {
                    Require(TmStore.RightSetAnalog, "изменение технологических параметров");
                    Point(r, "analog").TechParams = r["params"]!.DeepClone().AsObject();
                    return new JsonObject();
                }
                case "alarms":
                {
                    // the setpoints of one analog, or the active setpoints of all
                    var points = r["ch"] != null ? [Point(r, "analog")] : Store.Points.Values.Where(p => p.Type == "analog");
                    var list = new JsonArray();
                    foreach (var p in points)
                    foreach (var a in p.Alarms.Where(a => r["ch"] != null || a.IsActive(p.Value)))
                    {
                        list.Add(new JsonObject
                        {
                            ["ch"] = p.Ch, ["rtu"] = p.Rtu, ["point"] = p.Point, ["id"] = a.Id, ["name"] = a.Name,
                            ["kind"] = a.Kind, ["threshold"] = a.Threshold, ["importance"] = a.Importance,
                            ["active"] = a.IsActive(p.Value),
                        });
                    }
                    return new JsonObject { ["items"] = list };
                }
                case "setalarm":
                {
                    Require(TmStore.RightSetAnalog, "изменение уставки");
                    var alarm = Point(r, "analog").Alarms.FirstOrDefault(a => a.Id == (int)r["alarm"]!)
                                ?? throw new KeyNotFoundException($"Нет уставки {r["alarm"]}");
                    alarm.Threshold = (double)r["threshold"]!;
                    return new JsonObject();
                }
                case "regulate":
                {
                    var p = Point(r, "analog");
                    Require(TmStore.RightTelecontrol, "телерегулирование");
                    if (!p.Telecontrol) throw new InvalidOperationException($"У объекта {p.Name} нет телерегулирования");
                    RequireConditions(p);
                    var value = (string)r["command"] switch
                    {
                        "up" => p.Value + p.Step,
                        "down" => p.Value - p.Step,
                        _ => (double)r["value"]!,
                    };
                    Store.AddEvent("control", p, $"ТР {p.Name}", value.ToString(System.Globalization.CultureInfo.InvariantCulture), UserName);
                    if (Store.Apply(p, value, p.Flags, DateTime.UtcNow, "analog", UserName)) changed.Add(p);
                    return new JsonObject();
                }
                case "tcpassword":
                    if (_user != null && _user.Password != (string)r["password"])
                        throw new UnauthorizedAccessException("Неверный пароль");
                    return new JsonObject();
                case "classes":
                    return new JsonObject { ["items"] = Store.Classes.GetValueOrDefault((string)r["type"] ?? "status")?.DeepClone() ?? new JsonArray() };
                case "retros":
                    return new JsonObject { ["items"] = Store.Retros.DeepClone() };
                case "techobjects":
                    return new JsonObject { ["items"] = Store.TechObjects.DeepClone() };
                case "token":
                {
                    // a name the external application logs in with, with the user's rights
                    var name = $"{UserName}-{Guid.NewGuid():N}"[..Math.Min(UserName.Length + 9, 40)];
                    Store.Users.Add(new TmUser
                    {
                        Id = Store.Users.Count == 0 ? 1 : Store.Users.Max(u => u.Id) + 1, Name = name,
                        Password = _user?.Password ?? "", Rights = _rights, Group = _user?.Group ?? "",
                    });
                    return new JsonObject { ["group"] = _user?.Group ?? "", ["name"] = name };
                }
                case "comtrade":
                {
                    // days are the folders of the oscillogram store, files the files of a day
                    var list = new JsonArray();
                    var day = (string)r["day"];
                    var dir = day == null ? Store.ComtradePath : Path.Combine(Store.ComtradePath, Path.GetFileName(day));
                    if (Store.ComtradePath.Length > 0 && Directory.Exists(dir))
                    {
                        var names = day == null ? Directory.GetDirectories(dir) : Directory.GetFiles(dir);
                        foreach (var n in names.Select(Path.GetFileName).Order()) list.Add(n);
                    }
                    return new JsonObject { ["items"] = list };
                }
                case "comtradefile":
                {
                    var name = ((string)r["name"] ?? "").Replace('\\', '/');
                    var path = Path.GetFullPath(Path.Combine(Store.ComtradePath, name));
                    if (Store.ComtradePath.Length > 0 && !File.Exists(path) && !name.Contains('/'))
                        path = Directory.EnumerateFiles(Store.ComtradePath, name, SearchOption.AllDirectories).FirstOrDefault() ?? path;
                    if (Store.ComtradePath.Length == 0 || !path.StartsWith(Path.GetFullPath(Store.ComtradePath)) || !File.Exists(path))
                        throw new KeyNotFoundException($"Нет файла {name}");
                    return new JsonObject { ["content"] = Convert.ToBase64String(File.ReadAllBytes(path)) };
                }
                case "retro":
                {
                    var p = Point(r);
                    var start = DateTimeOffset.FromUnixTimeMilliseconds((long)r["start"]!).UtcDateTime;
                    var end = DateTimeOffset.FromUnixTimeMilliseconds((long)r["end"]!).UtcDateTime;
                    var list = new JsonArray();
                    foreach (var h in p.History.Where(h => h.Time >= start && h.Time <= end))
                        list.Add(new JsonObject { ["time"] = new DateTimeOffset(h.Time).ToUnixTimeMilliseconds(), ["value"] = h.Value, ["flags"] = h.Flags });
                    // the value in force at the start
                    var before = p.History.LastOrDefault(h => h.Time < start);
                    return new JsonObject
                    {
                        ["values"] = list,
                        ["before"] = before.Time == default ? null
                            : new JsonObject { ["time"] = new DateTimeOffset(before.Time).ToUnixTimeMilliseconds(), ["value"] = before.Value, ["flags"] = before.Flags },
                    };
                }
                case "trace":
                {
                    var key = ((string)r["type"] ?? "status", (int)r["ch"]!, (int)r["rtu"]!, (int)r["point"]!);
                    if ((bool)r["on"]!) _traces[key] = (int?)r["filter"] ?? 0;
                    else _traces.Remove(key);
                    return new JsonObject();
                }
                case "checkscript":
                {
                    // the point's conditions, each met or not by the current values; none: met
                    var conditions = new JsonArray();
                    foreach (var (text, met) in Store.CheckConditions(Point(r)))
                        conditions.Add(new JsonObject { ["text"] = text, ["met"] = met });
                    return new JsonObject { ["met"] = conditions.All(c => (bool)c!["met"]!), ["conditions"] = conditions };
                }
                case "overridescript":
                    // the next telecontrol of this connection passes its conditions
                    _scriptOverridden = true;
                    return new JsonObject();
                case "expression":
                    return new JsonObject { ["value"] = Store.Evaluate((string)r["expression"] ?? "") };
                case "relay":
                    _relay.Clear();
                    foreach (var a in r["addrs"]!.AsArray()) _relay.Add(((int)a![0]!, (int)a[1]!, (int)a[2]!));
                    foreach (var (ch, rtu, point) in _relay)
                        if (Store.Find("status", ch, rtu, point) is { } p) changed.Add(p);
                    return new JsonObject();
                case "mqttsub":
                    _subscriptions[(string)r["topic"]!] = (uint)r["sid"]!;
                    return new JsonObject();
                case "mqttunsub":
                    _subscriptions.Remove((string)r["topic"]!);
                    return new JsonObject();
                case "mqttpub":
                {
                    var topic = (string)r["topic"]!;
                    var payload = Convert.FromBase64String((string)r["payload"] ?? "");
                    var responseTopic = (string)r["responseTopic"] ?? "";
                    var userId = _user?.Id ?? 0;
                    after.Add(() => _host.Publish(topic, payload, responseTopic, userId));
                    return new JsonObject();
                }
                default:
                    if (op.StartsWith("cfs.") || op.StartsWith("delta.")) return HandleCfs(op, r);
                    throw new InvalidOperationException($"Неизвестный запрос {op}");
            }
        }

        private JsonObject Tree(JsonObject r)
        {
            var items = new JsonArray();
            if (r["ch"] == null)
            {
                foreach (var (ch, name) in Store.Channels.OrderBy(c => c.Key))
                    items.Add(new JsonObject { ["ch"] = ch, ["name"] = name });
            }
            else if (r["rtu"] == null)
            {
                foreach (var ((ch, rtu), name) in Store.Rtus.Where(x => x.Key.Item1 == (int)r["ch"]!).OrderBy(x => x.Key.Item2))
                    items.Add(new JsonObject { ["ch"] = ch, ["rtu"] = rtu, ["name"] = name });
            }
            else
            {
                foreach (var p in Store.Points.Values
                             .Where(p => p.Type == (string)r["type"] && p.Ch == (int)r["ch"]! && p.Rtu == (int)r["rtu"]!)
                             .OrderBy(p => p.Point))
                    items.Add(p.ToJson());
            }
            return new JsonObject { ["items"] = items };
        }

        /// <summary>
        /// Sends a "CM" datagram (type 0x8100, status) when the point is on this session's relay list.
        /// Layout: "CM", int32 index (1-based, in the relay list), uint16 type, uint16 ch, rtu, point,
        /// uint16 status, uint16 s2, uint32 flags.
        /// </summary>
        public void RelayIfFollowed(TmPoint point)
        {
            if (point.Type != "status") return;
            int index;
            lock (Store.Lock) index = _relay.IndexOf((point.Ch, point.Rtu, point.Point)) + 1;
            if (index == 0) return;
            var d = new byte[22];
            d[0] = (byte)'C';
            d[1] = (byte)'M';
            BinaryPrimitives.WriteInt32LittleEndian(d.AsSpan(2), index);
            BinaryPrimitives.WriteUInt16LittleEndian(d.AsSpan(6), 0x8100);
            BinaryPrimitives.WriteUInt16LittleEndian(d.AsSpan(8), (ushort)point.Ch);
            BinaryPrimitives.WriteUInt16LittleEndian(d.AsSpan(10), (ushort)point.Rtu);
            BinaryPrimitives.WriteUInt16LittleEndian(d.AsSpan(12), (ushort)point.Point);
            BinaryPrimitives.WriteUInt16LittleEndian(d.AsSpan(14), (ushort)point.Value);
            BinaryPrimitives.WriteUInt32LittleEndian(d.AsSpan(18), point.Flags);
            Push(d);
        }

        /// <summary>
        /// Sends a "TR" datagram ("1;text", a received value) when this session traces the point.
        /// </summary>
        public void TraceIfFollowed(TmPoint point)
        {
            string text;
            lock (Store.Lock)
            {
                if (!_traces.TryGetValue((point.Type, point.Ch, point.Rtu, point.Point), out var filter)) return;
                if (filter != 0 && (filter & 1) == 0) return;
                text = $"1;{point.Time.ToLocalTime():dd.MM.yyyy HH:mm:ss.fff} {point.Ch}:{point.Rtu}:{point.Point} {point.Name} = " +
                       $"{point.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)} [0x{point.Flags:X8}]";
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            var d = new byte[2 + bytes.Length + 1];
            d[0] = (byte)'T';
            d[1] = (byte)'R';
            bytes.CopyTo(d, 2);
            Push(d);
        }

        /// <summary>
        /// Sends a "po" datagram when this session subscribed to the topic. Layout: "po", uint32
        /// subscription id, uint32 user id, uint16 + topic, uint16 + response topic, uint32 + payload
        /// (lengths in bytes, UTF-8 texts).
        /// </summary>
        public void DeliverIfSubscribed(string topic, byte[] payload, string responseTopic, int userId)
        {
            uint sid;
            lock (Store.Lock)
            {
                if (!_subscriptions.TryGetValue(topic, out sid)) return;
            }
            var t = Encoding.UTF8.GetBytes(topic);
            var rt = Encoding.UTF8.GetBytes(responseTopic);
            var d = new byte[2 + 4 + 4 + 2 + t.Length + 2 + rt.Length + 4 + payload.Length];
            var s = d.AsSpan();
            s[0] = (byte)'p';
            s[1] = (byte)'o';
            BinaryPrimitives.WriteUInt32LittleEndian(s[2..], sid);
            BinaryPrimitives.WriteUInt32LittleEndian(s[6..], (uint)userId);
            BinaryPrimitives.WriteUInt16LittleEndian(s[10..], (ushort)t.Length);
            t.CopyTo(s[12..]);
            var o = 12 + t.Length;
            BinaryPrimitives.WriteUInt16LittleEndian(s[o..], (ushort)rt.Length);
            rt.CopyTo(s[(o + 2)..]);
            o += 2 + rt.Length;
            BinaryPrimitives.WriteUInt32LittleEndian(s[o..], (uint)payload.Length);
            payload.CopyTo(s[(o + 4)..]);
            Push(d);
        }
    }
}
