/*
 * Runs the topology service as a separate process against the shared TmServerHost and the local
 * oikdb database. TopologyModel queues SQL inserts and adds TM statuses to the server's store;
 * Save writes the rows, and it must come before TopologyService is created, because the
 * constructor waits for the first whole-topology publication. TopologyService connects a user
 * through the Tm library before starting the process; its native callback queues MQTT messages,
 * which WaitFor, WaitForChange and Request take in turn. Each test declares the service after the
 * model, so the using statements stop the process before the model's rows are deleted.
 */
using Xunit;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Topology.Services;
using Npgsql;
using TmServer;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The topology service as its start line runs it, against the TM server stand-in and the local database:
/// the model in, a status change, the published topology out.
/// </summary>
[Collection("TmServer")]
public class TopologyServiceTests(TmServerFixture server)
{
    /// <summary>
    /// The breaker starts on and is switched off, after which the change publication must name the
    /// line and the ground switch, and only those.
    /// </summary>
    [Fact]
    public void BreakerOff_PublishesTheLineWithoutVoltage()
    {
        using var model = new TopologyModel(server.Server);
        var source = model.Add(110, itemType: 16);
        var breaker = model.Add(101);
        var line = model.Add(108);
        var groundSwitch = model.Add(105, itemType: 20);
        model.Node(source, breaker);
        model.Node(breaker, line);
        model.Node(line, groundSwitch);
        // Bind returns the address so the test can switch that status later.
        var breakerStatus = model.Bind(breaker, model.Status(1));
        // The ground switch is bound to a status of 0, so it adds no ground and all four show only
        // voltage.
        model.Bind(groundSwitch, model.Status(0));
        model.Save();

        using var service = new TopologyService(server.Server);
        Assert.Equal([CimTopologyStatus.VoltageOn, CimTopologyStatus.VoltageOn, CimTopologyStatus.VoltageOn, CimTopologyStatus.VoltageOn],
            service.EquipmentStatus(source, breaker, line, groundSwitch));

        // The status is changed through the TM API on the test's connection; WaitForChange skips
        // publications that do not name the line.
        service.SetStatus(breakerStatus, 0);
        var changed = service.WaitForChange(line);
        Assert.Equal(CimTopologyStatus.None, changed[line]);
        Assert.Equal(CimTopologyStatus.None, changed[groundSwitch]);
        // Only elements whose state changed are published, so the source and the breaker, which
        // keep voltage, are absent.
        Assert.False(changed.ContainsKey(source));
        // the open breaker keeps the voltage of its source side
        Assert.False(changed.ContainsKey(breaker));
    }

    [Fact]
    public void EquipmentWithTwoStatuses_FollowsTheOneItKeeps()
    {
        using var model = new TopologyModel(server.Server);
        // a breaker bound twice, and a source with a tmlink and a binding; every status is on
        var source = model.Add(110, itemType: 16);
        var breaker = model.Add(101);
        var line = model.Add(108);
        model.Node(source, breaker);
        model.Node(breaker, line);
        model.Bind(breaker, model.Status(1));
        model.Bind(breaker, model.Status(1));
        // The source names a status through its tmlink and also has a binding row, both on.
        var boundSource = model.Add(110, itemType: 16, tmLink: model.Status(1));
        var fedLine = model.Add(108);
        model.Node(boundSource, fedLine);
        model.Bind(boundSource, model.Status(1));
        model.Save();

        using var service = new TopologyService(server.Server);
        Assert.Equal([CimTopologyStatus.VoltageOn, CimTopologyStatus.VoltageOn],
            service.EquipmentStatus(line, fedLine));
    }
}

/// <summary>
/// A small CIM model of its own scheme in oikdb, with its TM statuses in the stand-in (channel 7, an
/// RTU per model); removed again on Dispose.
/// </summary>
public sealed class TopologyModel : IDisposable
{
    /// <summary>
    /// Every model uses channel 7; the RTU is taken from the scheme.
    /// </summary>
    private const int Channel = 7;
    private readonly TmServerHost _server;
    /// <summary>
    /// Each Terminals list is filled later by Node; being a reference, it can be added to through
    /// the tuple that Single returns, so Save sees all terminals.
    /// </summary>
    private readonly List<(Guid Id, int Obj, int ClassId, int ItemType, string TmLink, List<Guid> Terminals)> _equipment = [];
    private readonly List<(Guid Id, Guid EquipmentId, Guid CnId)> _terminals = [];
    private readonly List<(Guid Id, List<Guid> Terminals)> _nodes = [];
    /// <summary>
    /// Commands are queued without a connection; Execute attaches one and runs them in queued
    /// order.
    /// </summary>
    private readonly List<NpgsqlCommand> _rows = [];

    /// <summary>
    /// A random scheme keeps the rows of different models apart in the shared database. The RTU is
    /// Scheme % 250 + 1, so it runs from 1 to 250: for example, scheme 100 250 gives RTU 1.
    /// </summary>
    public int Scheme { get; } = Random.Shared.Next(100_000, 2_000_000);
    private int Rtu => Scheme % 250 + 1;

    public TopologyModel(TmServerHost server)
    {
        _server = server;
    }

    /// <summary>Equipment of the CIM class; a voltage source (item type 16) may name its status (tmlink).</summary>
    public Guid Add(int classId, int itemType = 0, TmAddr tmLink = null)
    {
        // Object numbers start at 1 and follow the order of Add, and the id encodes scheme and
        // object together.
        var obj = _equipment.Count + 1;
        var id = GuidUtil.EncodeCimEquipment(Scheme, obj);
        // The link is stored as its text, and stays null when no link is given.
        _equipment.Add((id, obj, classId, itemType, tmLink?.ToString(), []));
        return id;
    }

    /// <summary>A connectivity node joining one new terminal of each equipment, in this order.</summary>
    public Guid Node(params Guid[] equipment)
    {
        // Every call makes a new node and a new terminal per listed equipment, so an element named
        // in two nodes ends up with two terminals.
        var node = (Id: Guid.NewGuid(), Terminals: new List<Guid>());
        foreach (var id in equipment)
        {
            var terminal = Guid.NewGuid();
            _terminals.Add((terminal, id, node.Id));
            // Single throws for an id that was not created by this model's Add.
            _equipment.Single(e => e.Id == id).Terminals.Add(terminal);
            node.Terminals.Add(terminal);
        }
        _nodes.Add(node);
        return node.Id;
    }

    /// <summary>Binds the equipment to a TM status (its main status binding).</summary>
    public TmAddr Bind(Guid equipment, TmAddr addr)
    {
        // The row is only queued; it is written by the next Save or Execute.
        Row("INSERT INTO oik_sch_bindings (binding_type, tob_scheme, tob_type, tob_object, tma, tma_type) VALUES (4, @s, 4, @o, @tma, 1)",
            ("s", Scheme), ("o", Obj(equipment)), ("tma", addr.ToTma()));
        return addr;
    }

    /// <summary>An active placard whose type has the action (1 ground, 2 gap, 3 generator, 0 none).</summary>
    public void Placard(Guid equipment, int action)
    {
        // The placard type id is Scheme * 10 + action, for example 1234562 for scheme 123456 with
        // a gap placard. ON CONFLICT lets a second placard of the same action reuse the type, and
        // Dispose deletes the whole range Scheme * 10 to Scheme * 10 + 9.
        Row("INSERT INTO oik_placards_types (id, name, action) VALUES (@id, 'tests', @a) ON CONFLICT (id) DO NOTHING",
            ("id", Scheme * 10 + action), ("a", action));
        Row("INSERT INTO oik_placards_active (id, type_id, tob_scheme, tob_type, tob_object) VALUES (@id, @t, @s, 4, @o)",
            ("id", Guid.NewGuid()), ("t", Scheme * 10 + action), ("s", Scheme), ("o", Obj(equipment)));
    }

    /// <summary>A place permitted for a portable ground, with the TM status that shows it.</summary>
    public TmAddr PermittedGround(Guid equipment, int value)
    {
        // The status is created with the given starting value; the service is expected to set it
        // to 1 when a placard is on the place.
        var addr = Status(value);
        Row("INSERT INTO oik_placards_permitted_grounds (equipment_id, tob_scheme, tob_type, tob_object, tma_status) VALUES (@e, @s, 4, @o, @tma)",
            ("e", equipment), ("s", Scheme), ("o", Obj(equipment)), ("tma", addr.ToTma()));
        return addr;
    }

    /// <summary>
    /// Rows queued by Bind, Placard or PermittedGround before Save are already in the queue, so
    /// they are written before the equipment, terminal and node rows.
    /// </summary>
    public void Save()
    {
        foreach (var e in _equipment)
        {
            // A missing link is passed as DBNull.Value, the ADO.NET value for SQL NULL.
            Row("INSERT INTO oik_cim_equipment (id, name, class_id, scheme_item_type, tmlink, terminals) VALUES (@id, @n, @c, @t, @l, @terms)",
                ("id", e.Id), ("n", $"tests {e.Obj}"), ("c", e.ClassId), ("t", e.ItemType), ("l", (object)e.TmLink ?? DBNull.Value),
                ("terms", e.Terminals.ToArray()));
        }
        foreach (var t in _terminals)
        {
            Row("INSERT INTO oik_cim_terminal (id, equipment_id, cn_id) VALUES (@id, @e, @cn)", ("id", t.Id), ("e", t.EquipmentId), ("cn", t.CnId));
        }
        foreach (var n in _nodes)
        {
            Row("INSERT INTO oik_cim_cn (id, terminals) VALUES (@id, @terms)", ("id", n.Id), ("terms", n.Terminals.ToArray()));
        }
        Execute();
    }

    /// <summary>Writes the rows queued since the last write (placards added while the service runs).</summary>
    public void Execute()
    {
        // Each call opens its own connection, and the queue is cleared after all commands have
        // run.
        using var db = TopologyService.OpenDb();
        foreach (var row in _rows)
        {
            row.Connection = db;
            row.ExecuteNonQuery();
        }
        _rows.Clear();
    }

    public void Dispose()
    {
        // Queued rows that were never written are dropped first, so Dispose runs only the deletes.
        _rows.Clear();
        Row("DELETE FROM oik_cim_equipment WHERE id = ANY(@ids)", ("ids", _equipment.Select(e => e.Id).ToArray()));
        Row("DELETE FROM oik_cim_terminal WHERE id = ANY(@ids)", ("ids", _terminals.Select(t => t.Id).ToArray()));
        Row("DELETE FROM oik_cim_cn WHERE id = ANY(@ids)", ("ids", _nodes.Select(n => n.Id).ToArray()));
        // Bindings, placards and permitted grounds have no kept ids and are removed by scheme
        // instead.
        Row("DELETE FROM oik_sch_bindings WHERE tob_scheme = @s", ("s", Scheme));
        Row("DELETE FROM oik_placards_active WHERE tob_scheme = @s", ("s", Scheme));
        Row("DELETE FROM oik_placards_permitted_grounds WHERE tob_scheme = @s", ("s", Scheme));
        Row("DELETE FROM oik_placards_types WHERE id BETWEEN @a AND @b", ("a", Scheme * 10), ("b", Scheme * 10 + 9));
        Execute();
    }

    private int Obj(Guid equipment) => _equipment.Single(e => e.Id == equipment).Obj;

    /// <summary>A new TM status in the stand-in.</summary>
    public TmAddr Status(int value, int classId = 0, TmFlags flags = TmFlags.None)
    {
        // The store's points are shared with the server's threads, so the next point number is
        // counted and the point inserted under the store's own lock.
        lock (_server.Store.Lock)
        {
            // The next point number is one more than the points already on this channel and RTU:
            // with two there, the new one is point 3.
            var point = _server.Store.Points.Keys.Count(k => k.Item2 == Channel && k.Item3 == Rtu) + 1;
            _server.Store.Points[("status", Channel, Rtu, point)] = new TmPoint
            {
                Ch = Channel, Rtu = Rtu, Point = point, Name = $"tests {point}", Value = value, ClassId = classId, Flags = (uint)flags,
            };
            return new TmAddr(TmType.Status, Channel, Rtu, point);
        }
    }

    /// <summary>
    /// Builds a command with no connection and appends it to the queue.
    /// </summary>
    private void Row(string sql, params (string Name, object Value)[] parameters)
    {
        var command = new NpgsqlCommand(sql);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        _rows.Add(command);
    }
}

/// <summary>
/// The service started as its README starts it, a process with the TM arguments and a config of its own, and a
/// user's connection that follows the published topology and sends requests under the client's topic names;
/// Dispose stops the service by the server's stop event.
/// </summary>
public sealed class TopologyService : IDisposable
{
    private readonly TmServerHost _server;
    /// <summary>
    /// Kept in a field so the delegate passed to native code stays reachable for as long as the
    /// connection can call it.
    /// </summary>
    private readonly TmNativeCallback _callback;
    /// <summary>
    /// Filled by the native callback and drained by WaitFor.
    /// </summary>
    private readonly BlockingCollection<MqttMessage> _messages = new();
    private readonly Process _process;
    /// <summary>
    /// Collects the process's output and error lines for the messages of a timeout and of a failed
    /// stop; it is locked because the output events arrive on other threads.
    /// </summary>
    private readonly StringBuilder _output = new();
    private readonly string _config = Path.GetTempFileName();
    /// <summary>
    /// Each Request takes the next id, so its answer can be recognised by SubscriptionId.
    /// </summary>
    private uint _subscriptionId = 9000;

    public int User { get; }

    /// <summary>
    /// Port, user and password come from environment variables, falling back to 5432 and "oik".
    /// </summary>
    public static NpgsqlConnection OpenDb()
    {
        var db = new NpgsqlConnection(
            $"Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PGPORT") ?? "5432"};Database=oikdb;" +
            $"Username={Environment.GetEnvironmentVariable("OIK_DB_USER") ?? "oik"};" +
            $"Password={Environment.GetEnvironmentVariable("OIK_DB_PASSWORD") ?? "oik"}");
        db.Open();
        return db;
    }

    /// <summary>Starts the service with the trace type in its config and waits for its first whole-topology publication.</summary>
    public TopologyService(TmServerHost server, TraceType traceType = TraceType.ToClosestSource)
    {
        _server = server;
        // The server store is given the same credentials, with the same defaults, as OpenDb uses.
        server.Store.SqlUser = Environment.GetEnvironmentVariable("OIK_DB_USER") ?? "oik";
        server.Store.SqlPassword = Environment.GetEnvironmentVariable("OIK_DB_PASSWORD") ?? "oik";

        _callback = OnCallback;
        // The test user connects and subscribes before the process starts, so the first
        // whole-topology publication cannot be missed.
        Tms.SetUserCredentials("operator", "op");
        User = Tms.Connect(".", "TMS", "Tests", _callback);
        Tms.MqttSubscribe(User, MqttKnownTopic.TopologyAllRelatedDataChanged);
        Tms.MqttSubscribe(User, MqttKnownTopic.TopologyChangeSome);

        File.WriteAllText(_config, $"<config><topology knxTopologySqlHost=\"127.0.0.1\" " +
            $"knxTopologySqlPort=\"{Environment.GetEnvironmentVariable("PGPORT") ?? "5432"}\" knxTopologyTraceType=\"{(int)traceType}\" /></config>");
        // The host comes from DOTNET_HOST_PATH when it is set; the working directory is the test
        // output, where the service's dll is looked up by its relative name.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // ArgumentList passes each argument as is, with no quoting needed for the config path.
        foreach (var arg in new[] { "Belbeno.Oik.Topology.dll", "--host", ".", "--server", "TMS", "--config", _config })
            start.ArgumentList.Add(arg);
        _process = Process.Start(start)!;
        // Handlers are attached before the asynchronous reads begin, so no line is lost.
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        // Returns only once the service has published the whole topology; otherwise it throws with
        // the service's output.
        WaitFor((uint)MqttKnownTopic.TopologyAllRelatedDataChanged);
    }

    private void OnCallback(int size, nint buf, nint param)
    {
        var span = TmNativeUtil.IntPtrToByteSpan(buf, size);
        // Only datagrams beginning with these two bytes are parsed as MQTT messages; any other
        // datagram is ignored.
        if (span is [112, 111, ..]) _messages.Add(Tms.ParseMqttDatagram(span));
    }

    public MqttMessage WaitFor(uint subscriptionId, int timeout = 20000)
    {
        // Waiting ends at the timeout or as soon as the process exits; taken messages with another
        // subscription id are discarded, not put back.
        var until = DateTime.Now.AddMilliseconds(timeout);
        while (DateTime.Now < until && !_process.HasExited)
        {
            if (_messages.TryTake(out var message, 200) && message.SubscriptionId == subscriptionId)
            {
                return message;
            }
        }
        // Both a timeout and an early exit of the process end here, with everything the process
        // wrote.
        lock (_output) throw new TimeoutException($"No message {subscriptionId}: {_output}");
    }

    /// <summary>The next published change that names the element.</summary>
    public Dictionary<Guid, CimTopologyStatus> WaitForChange(Guid element)
    {
        // Publications that do not name the element are skipped; each WaitFor has its own
        // 20-second limit, so the loop ends when no change arrives within that time.
        while (true)
        {
            var message = WaitFor((uint)MqttKnownTopic.TopologyChangeSome);
            var items = JsonSerializer.Deserialize<MqttTopologyChangeSomeDto>(message.Payload.GetRawOrDecompressedString()).Items;
            if (items.ContainsKey(element))
            {
                return items;
            }
        }
    }

    /// <summary>Publishes a request with a response topic of its own and reads the answer.</summary>
    public T Request<T>(MqttKnownTopic topic, object request)
    {
        // A fresh topic and id per request keep answers to different requests apart; the topic is
        // dropped again once the answer has arrived.
        var id = ++_subscriptionId;
        var responseTopic = $"tests/topology/{Guid.NewGuid():N}";
        Tms.MqttSubscribe(User, responseTopic, id);
        // A null request is serialized as JSON null.
        Tms.MqttPublish(User, topic.GetTopicName(), JsonSerializer.SerializeToUtf8Bytes(request), responseTopic);
        var answer = WaitFor(id);
        Tms.MqttUnsubscribe(User, responseTopic);
        return JsonSerializer.Deserialize<T>(answer.Payload.GetRawOrDecompressedString());
    }

    /// <summary>
    /// The statuses are compared by position in the tests, in the order the ids are passed.
    /// </summary>
    public List<CimTopologyStatus> EquipmentStatus(params Guid[] equipment) =>
        Request<MqttTopologyEquipmentStatusResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentStates,
            new MqttTopologyEquipmentStatusRequestDto { EquipmentIds = [.. equipment] }).Statuses;

    public void SetStatus(TmAddr addr, int value)
    {
        // The API acts on the test user's connection; Result blocks until the call completes, and
        // the assert requires it to succeed.
        var api = new TmsApi();
        api.SetCid(User);
        Assert.True(api.SetStatus(addr.Ch, addr.Rtu, addr.Point, value).Result);
    }

    public int GetStatus(TmAddr addr)
    {
        // Reads the value straight from the server's store under its lock; an address with no such
        // status throws.
        lock (_server.Store.Lock) return (int)_server.Store.Points[("status", addr.Ch, addr.Rtu, addr.Point)].Value;
    }

    public void Dispose()
    {
        // The server's stop event asks the service to exit; after 15 seconds it is killed.
        _server.StopTask("Topology");
        var stopped = _process.WaitForExit(15000);
        if (!stopped) _process.Kill();
        Tms.Disconnect(User);
        File.Delete(_config);
        // The assert comes last, so disconnecting and deleting the config happen even when the
        // stop failed; the service's output is the failure message.
        lock (_output) Assert.True(stopped, _output.ToString());
    }
}
