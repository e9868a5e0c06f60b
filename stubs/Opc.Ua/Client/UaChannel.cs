// Part of the OPC UA stack stand-in (stands in for the OPC UA TCP transport channel of Opc.Ua.Client): one
// loopback TCP connection to the stand-in server, requests {"id","op",...} answered by {"id","ok","result"} or
// {"id","ok":false,"status","error"}, and data change pushes {"push":{...}}.

using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Opc.Ua.Client;

internal sealed class UaChannel : IDisposable
{
    private readonly TcpClient _tcp;
    private readonly StreamWriter _writer;
    private readonly object _writeLock = new();
    private readonly ConcurrentDictionary<long, TaskCompletionSource<JsonObject>> _pending = new();
    private long _lastId;
    private volatile bool _open = true;

    public Action<JsonObject> Pushed { get; set; }
    public bool Connected => _open && _tcp.Connected;

    /// <summary>
    /// Connects to the server of an endpoint URL "opc.tcp://host[:port][/path]": any host is this machine
    /// (127.0.0.1), the port is the URL's (4840 when none).
    /// </summary>
    public UaChannel(string endpointUrl, int timeoutMs)
    {
        var uri = new Uri(endpointUrl);
        var port = uri.IsDefaultPort || uri.Port <= 0 ? 4840 : uri.Port;
        _tcp = new TcpClient();
        try
        {
            if (!_tcp.ConnectAsync(IPAddress.Loopback, port).Wait(timeoutMs))
                throw new ServiceResultException(StatusCodes.BadTimeout, $"no answer from {endpointUrl}");
        }
        catch (AggregateException e)
        {
            _tcp.Dispose();
            throw new ServiceResultException(StatusCodes.BadCommunicationError, $"{endpointUrl}: {e.InnerException?.Message}");
        }
        catch (ServiceResultException)
        {
            _tcp.Dispose();
            throw;
        }
        var stream = _tcp.GetStream();
        _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        var reader = new StreamReader(stream, Encoding.UTF8);
        new Thread(() => ReadLoop(reader)) { IsBackground = true, Name = "opcua-channel" }.Start();
    }

    private void ReadLoop(StreamReader reader)
    {
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var message = JsonNode.Parse(line)!.AsObject();
                if (message["push"] is JsonObject push)
                    Pushed?.Invoke(push);
                else if (_pending.TryRemove((long)message["id"]!, out var waiter))
                    waiter.TrySetResult(message);
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException)
        {
        }
        finally
        {
            _open = false;
            foreach (var waiter in _pending.Values)
                waiter.TrySetException(new ServiceResultException(StatusCodes.BadNotConnected, "connection lost"));
        }
    }

    public JsonObject Request(string op, JsonObject args, int timeoutMs)
    {
        if (!Connected)
            throw new ServiceResultException(StatusCodes.BadNotConnected);
        var id = Interlocked.Increment(ref _lastId);
        var waiter = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = waiter;
        var message = args ?? new JsonObject();
        message["id"] = id;
        message["op"] = op;
        try
        {
            lock (_writeLock) _writer.WriteLine(message.ToJsonString());
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            _pending.TryRemove(id, out _);
            throw new ServiceResultException(StatusCodes.BadCommunicationError, e.Message);
        }
        JsonObject answer;
        try
        {
            answer = waiter.Task.WaitAsync(TimeSpan.FromMilliseconds(timeoutMs)).GetAwaiter().GetResult();
        }
        catch (TimeoutException)
        {
            _pending.TryRemove(id, out _);
            throw new ServiceResultException(StatusCodes.BadTimeout, op);
        }
        if (!(bool)answer["ok"]!)
            throw new ServiceResultException((uint)answer["status"]!, (string)answer["error"]);
        return answer["result"]?.AsObject() ?? new JsonObject();
    }

    public void Dispose()
    {
        _open = false;
        _tcp.Dispose();
    }
}
