// Part of the OPC UA stack stand-in: the stand-in OPC UA server (stands in for the OPC UA server the client task
// reads). Listens on 127.0.0.1, answers the stand-in client's requests (line-delimited JSON over TCP): endpoints,
// sessions with user check, read, browse path translation, subscriptions whose items report their value on
// creation and on every change. Values change by their "values" cycle, by SetValue or the console.

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Opc.Ua.Server;

public sealed class UaServerHost : IDisposable
{
    private readonly TcpListener _listener;
    private readonly List<Connection> _connections = [];
    private readonly CancellationTokenSource _cts = new();
    private readonly object _lock = new();
    private uint _lastSubscription;

    public UaNodeStore Store { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public UaServerHost(UaNodeStore store, int port)
    {
        Store = store;
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
        _listener.Start();
        new Thread(AcceptLoop) { IsBackground = true, Name = "opcua-accept" }.Start();
        new Thread(ChangeLoop) { IsBackground = true, Name = "opcua-changes" }.Start();
    }

    private void AcceptLoop()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                var connection = new Connection(this, _listener.AcceptTcpClient());
                lock (_lock) _connections.Add(connection);
                new Thread(connection.Run) { IsBackground = true, Name = "opcua-session" }.Start();
            }
        }
        catch (Exception) when (_cts.IsCancellationRequested)
        {
        }
        catch (SocketException)
        {
        }
    }

    private void ChangeLoop()
    {
        while (!_cts.Token.WaitHandle.WaitOne(100))
        {
            var now = DateTime.UtcNow;
            foreach (var node in Store.Nodes.Where(n => n.PeriodMs > 0 && n.Values.Length > 0 && n.NextChange <= now).ToList())
            {
                lock (_lock)
                {
                    node.NextChange = now.AddMilliseconds(node.PeriodMs);
                    node.Value = node.Values[node.NextIndex];
                    node.NextIndex = (node.NextIndex + 1) % node.Values.Length;
                    node.SourceTimestamp = now;
                }
                Notify(node);
            }
        }
    }

    /// <summary>
    /// Sets a node's value (text in the node's type) and status; the subscribed items report it.
    /// </summary>
    public void SetValue(string nodeId, string value, StatusCode status)
    {
        var node = Store.Find(nodeId) ?? throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, nodeId);
        lock (_lock)
        {
            node.Value = TypeInfo.Cast(value, node.Type);
            node.Status = status;
            node.SourceTimestamp = DateTime.UtcNow;
        }
        Notify(node);
    }

    private void Notify(UaNode node)
    {
        List<Connection> connections;
        lock (_lock) connections = _connections.ToList();
        foreach (var c in connections) c.Notify(node);
    }

    /// <summary>Drops every client connection (as a server restart does).</summary>
    public void DropConnections()
    {
        List<Connection> connections;
        lock (_lock) connections = _connections.ToList();
        foreach (var c in connections) c.Close();
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener.Stop();
        DropConnections();
    }

    private sealed class Connection(UaServerHost host, TcpClient tcp)
    {
        private readonly object _writeLock = new();
        private StreamWriter _writer;
        private bool _active;
        // subscription id -> (client handle -> node id)
        private readonly Dictionary<uint, Dictionary<uint, string>> _subscriptions = [];

        public void Run()
        {
            try
            {
                var stream = tcp.GetStream();
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                var reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var request = JsonNode.Parse(line)!.AsObject();
                    var after = new List<Action>();
                    JsonObject answer;
                    try
                    {
                        answer = new JsonObject { ["id"] = (long)request["id"]!, ["ok"] = true, ["result"] = Handle(request, after) };
                    }
                    catch (ServiceResultException e)
                    {
                        answer = new JsonObject
                        {
                            ["id"] = (long)request["id"]!, ["ok"] = false, ["status"] = e.StatusCode.Code, ["error"] = e.Message,
                        };
                    }
                    Send(answer);
                    foreach (var action in after) action();
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException)
            {
            }
            finally
            {
                Close();
                lock (host._lock) host._connections.Remove(this);
            }
        }

        private JsonObject Handle(JsonObject r, List<Action> after)
        {
            var op = (string)r["op"];
            if (op != "getendpoints" && op != "createsession" && !_active)
                throw new ServiceResultException(0x80260000 /* BadSessionIdInvalid */, "no session");
            switch (op)
            {
                case "getendpoints":
                    return new JsonObject { ["endpoints"] = new JsonArray((string)r["url"]) };
                case "createsession":
                {
                    var user = (string)r["user"];
                    if (string.IsNullOrEmpty(user) ? !host.Store.AllowAnonymous
                        : !host.Store.Users.Contains((user, (string)r["password"] ?? "")))
                        throw new ServiceResultException(StatusCodes.BadIdentityTokenRejected, $"user '{user}' rejected");
                    _active = true;
                    return new JsonObject { ["namespaces"] = new JsonArray(host.Store.Namespaces.Select(n => (JsonNode)n).ToArray()) };
                }
                case "closesession":
                    _active = false;
                    lock (host._lock) _subscriptions.Clear();
                    return new JsonObject();
                case "read":
                {
                    var values = new JsonArray();
                    foreach (var n in r["nodes"]!.AsArray())
                    {
                        var node = host.Store.Find((string)n!["node"]);
                        DataValue dv;
                        // This stub serves only the Value attribute, while a real OPC UA server
                        // also answers reads of other attributes of a node, such as BrowseName or
                        // DisplayName.
                        if (node == null)
                            dv = new DataValue { StatusCode = StatusCodes.BadNodeIdUnknown, ServerTimestamp = DateTime.UtcNow };
                        else if ((uint)n["attribute"]! != Attributes.Value)
                            dv = new DataValue { StatusCode = StatusCodes.BadAttributeIdInvalid, ServerTimestamp = DateTime.UtcNow };
                        else
                            lock (host._lock) dv = node.ToDataValue();
                        values.Add(UaWire.Encode(dv));
                    }
                    return new JsonObject { ["values"] = values };
                }
                case "translate":
                {
                    var results = new JsonArray();
                    foreach (var p in r["paths"]!.AsArray())
                    {
                        var elements = p!["elements"]!.AsArray().Select(e => (string)e).ToArray();
                        // A path is resolved here only when it starts at the root folder, while a
                        // real server translates browse paths from any starting node.
                        var node = (string)p["start"] == ObjectIds.RootFolder.ToString()
                            ? host.Store.Nodes.FirstOrDefault(n => n.Path.SequenceEqual(elements))
                            : null;
                        results.Add(new JsonObject
                        {
                            ["status"] = node == null ? StatusCodes.BadNoMatch : StatusCodes.Good,
                            ["targets"] = node == null ? new JsonArray() : new JsonArray(node.NodeId.ToString()),
                        });
                    }
                    return new JsonObject { ["results"] = results };
                }
                case "createsubscription":
                {
                    var id = Interlocked.Increment(ref host._lastSubscription);
                    lock (host._lock) _subscriptions[id] = [];
                    return new JsonObject { ["subscription"] = id };
                }
                case "deletesubscription":
                    lock (host._lock) _subscriptions.Remove((uint)r["subscription"]!);
                    return new JsonObject();
                case "monitor":
                {
                    var id = (uint)r["subscription"]!;
                    var created = new List<(uint, UaNode)>();
                    lock (host._lock)
                    {
                        if (!_subscriptions.TryGetValue(id, out var items))
                            throw new ServiceResultException(0x80280000 /* BadSubscriptionIdInvalid */, $"subscription {id}");
                        foreach (var item in r["items"]!.AsArray())
                        {
                            var node = host.Store.Find((string)item!["node"]);
                            // An unknown node or a non-reporting item is skipped here without any
                            // result, while a real server returns a status for each item of
                            // CreateMonitoredItems and also keeps items that are disabled.
                            if (node == null || !(bool)item["reporting"]!) continue;
                            items[(uint)item["handle"]!] = node.NodeId.ToString();
                            created.Add(((uint)item["handle"]!, node));
                        }
                    }
                    // each new item reports its current value first
                    after.Add(() =>
                    {
                        // This stub pushes values on the connection unasked, while in OPC UA the
                        // server sends data changes only in its answers to the client's Publish
                        // requests.
                        foreach (var (handle, node) in created) Push(id, handle, node);
                    });
                    return new JsonObject();
                }
                default:
                    throw new ServiceResultException(0x800B0000 /* BadServiceUnsupported */, op);
            }
        }

        public void Notify(UaNode node)
        {
            List<(uint, uint)> targets;
            lock (host._lock)
                targets = _subscriptions.SelectMany(s => s.Value.Where(i => i.Value == node.NodeId.ToString())
                    .Select(i => (s.Key, i.Key))).ToList();
            foreach (var (subscription, handle) in targets) Push(subscription, handle, node);
        }

        private void Push(uint subscription, uint handle, UaNode node)
        {
            DataValue dv;
            lock (host._lock) dv = node.ToDataValue();
            Send(new JsonObject
            {
                ["push"] = new JsonObject { ["subscription"] = subscription, ["handle"] = handle, ["value"] = UaWire.Encode(dv) },
            });
        }

        private void Send(JsonObject message)
        {
            try
            {
                lock (_writeLock) _writer?.WriteLine(message.ToJsonString());
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException)
            {
            }
        }

        public void Close() => tcp.Dispose();
    }
}
