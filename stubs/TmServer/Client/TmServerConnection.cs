// Stand-in for the TM server's native client library (if_cfs): one client connection to the
// TM server stand-in (stubs/TmServer) over loopback, line-delimited JSON over TCP. Any server
// address a program gives maps to 127.0.0.1 and the port of the setting TMSERVER_PORT.

using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Native.Client;

internal static class TmServerEndpoint
{
    public const int DefaultPort = 17720;

    /// <summary>
    /// The port comes from the environment variable TMSERVER_PORT, else the default.
    /// </summary>
    public static int Port =>
        int.TryParse(Environment.GetEnvironmentVariable("TMSERVER_PORT"), out var port) && port > 0 ? port : DefaultPort;

    public const string Address = "127.0.0.1";
}

internal sealed class TmServerConnection : IDisposable
{
    private static int _lastCid;
    private static readonly ConcurrentDictionary<int, TmServerConnection> Connections = new();

    /// <summary>
    /// Raised when the server asks the task on a connection to stop.
    /// </summary>
    public static event Action StopRequested = delegate { };

    private readonly object _sync = new();
    private readonly ConcurrentDictionary<long, TaskCompletionSource<JsonObject>> _pending = new();
    private readonly BlockingCollection<byte[]> _datagrams = new();
    private readonly CancellationTokenSource _cts = new();
    private TcpClient _tcp;
    private StreamWriter _writer;
    private long _lastId;
    private bool _refused;

    public int Cid { get; }
    public string Server { get; }
    public string Application { get; }
    public string User { get; }
    public string Password { get; }
    public TmNativeCallback Callback { get; }
    public IntPtr CallbackParameter { get; }

    public uint ReconnectCount { get; private set; }
    public bool IsConnected { get; private set; }
    public string ErrorText { get; private set; } = string.Empty;

    private TmServerConnection(string server, string application, string user, string password,
        TmNativeCallback callback, IntPtr callbackParameter)
    {
        Cid = Interlocked.Increment(ref _lastCid);
        Server = server;
        Application = application;
        User = user ?? string.Empty;
        Password = password ?? string.Empty;
        Callback = callback;
        CallbackParameter = callbackParameter;
    }

    public static TmServerConnection Open(string server, string application, string user,
        string password, TmNativeCallback callback, IntPtr callbackParameter)
    {
        var connection = new TmServerConnection(server, application, user, password, callback, callbackParameter);
        Connections[connection.Cid] = connection;
        connection.TryConnect();
        new Thread(connection.KeepConnected) { IsBackground = true, Name = $"tmc-keep-{connection.Cid}" }.Start();
        new Thread(connection.DispatchDatagrams) { IsBackground = true, Name = $"tmc-callback-{connection.Cid}" }.Start();
        return connection;
    }

    public static TmServerConnection Find(int cid) => Connections.TryGetValue(cid, out var c) ? c : null;

    public static TmServerConnection Get(int cid) =>
        Find(cid) ?? throw new TmNativeException($"Нет соединения с идентификатором {cid}");

    /// <summary>
    /// Sends one request and waits for its answer. Throws TmNativeException when there is no link
    /// or the server answers with an error.
    /// </summary>
    public JsonObject Request(string op, JsonObject args = null, int timeoutMs = 10000)
    {
        var id = Interlocked.Increment(ref _lastId);
        var message = args ?? new JsonObject();
        message["id"] = id;
        message["op"] = op;
        var tcs = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = tcs;
        try
        {
            lock (_sync)
            {
                if (_writer == null || (!IsConnected && op != "connect"))
                    throw new TmNativeException("Нет связи с сервером");
                _writer.WriteLine(message.ToJsonString());
                _writer.Flush();
            }

            if (!tcs.Task.Wait(timeoutMs))
                throw new TmNativeException($"Сервер не ответил на запрос {op}");
            var answer = tcs.Task.Result;
            if (answer["ok"]?.GetValue<bool>() != true)
                throw answer["lost"] is null
                    ? new TmServerRefusedException(answer["error"]?.GetValue<string>() ?? $"Ошибка запроса {op}")
                    : new TmNativeException(answer["error"]!.GetValue<string>());
            return answer["result"] as JsonObject ?? new JsonObject();
        }
        catch (IOException e)
        {
            Drop(e.Message);
            throw new TmNativeException(e.Message);
        }
        catch (AggregateException e) when (e.InnerException is TmNativeException tne)
        {
            throw tne;
        }
        finally
        {
            _pending.TryRemove(id, out _);
        }
    }

    private void TryConnect()
    {
        if (_refused) return;
        TcpClient tcp = null;
        try
        {
            tcp = new TcpClient { NoDelay = true };
            tcp.Connect(TmServerEndpoint.Address, TmServerEndpoint.Port);
            var stream = tcp.GetStream();
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = false };
            var reader = new StreamReader(stream, new UTF8Encoding(false));
            lock (_sync)
            {
                _tcp = tcp;
                _writer = writer;
            }

            new Thread(() => ReadLoop(tcp, reader)) { IsBackground = true, Name = $"tmc-read-{Cid}" }.Start();
            Request("connect", new JsonObject
            {
                ["server"] = Server,
                ["app"] = Application,
                ["user"] = User,
                ["password"] = Password,
            });
            ErrorText = string.Empty;
            ReconnectCount++;
            IsConnected = true;
        }
        catch (Exception e)
        {
            lock (_sync)
            {
                IsConnected = false;
                _writer = null;
                _tcp = null;
            }
            tcp?.Dispose();
            ErrorText = e is TmNativeException ? e.Message : $"Сервер недоступен: {e.Message}";
            // A refused login is final; an unreachable server is tried again.
            _refused = e is TmServerRefusedException;
        }
    }

    private void KeepConnected()
    {
        while (!_cts.IsCancellationRequested)
        {
            if (_cts.Token.WaitHandle.WaitOne(1000)) break;
            if (!IsConnected && !_refused) TryConnect();
        }
    }

    private void ReadLoop(TcpClient tcp, StreamReader reader)
    {
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (JsonNode.Parse(line) is not JsonObject message) continue;
                if (message["push"] is JsonNode push)
                {
                    _datagrams.Add(Convert.FromBase64String(push.GetValue<string>()));
                }
                else if (message["stop"] is not null)
                {
                    StopRequested();
                }
                else if (message["id"] is JsonNode idNode && _pending.TryGetValue(idNode.GetValue<long>(), out var tcs))
                {
                    tcs.TrySetResult(message);
                }
            }
        }
        catch (Exception)
        {
            // the link is gone; handled below
        }

        lock (_sync)
        {
            if (_tcp == tcp) Drop("Соединение с сервером разорвано");
        }
    }

    private void Drop(string reason)
    {
        lock (_sync)
        {
            IsConnected = false;
            _writer = null;
            _tcp?.Dispose();
            _tcp = null;
        }
        ErrorText = reason;
        foreach (var tcs in _pending.Values)
            tcs.TrySetResult(new JsonObject { ["ok"] = false, ["error"] = reason, ["lost"] = true });
    }

    private void DispatchDatagrams()
    {
        try
        {
            foreach (var datagram in _datagrams.GetConsumingEnumerable(_cts.Token))
            {
                if (Callback == null) continue;
                var buf = Marshal.AllocHGlobal(Math.Max(datagram.Length, 1));
                try
                {
                    Marshal.Copy(datagram, 0, buf, datagram.Length);
                    Callback(datagram.Length, buf, CallbackParameter);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"TM callback: {e.Message}");
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public void Dispose()
    {
        Connections.TryRemove(Cid, out _);
        _cts.Cancel();
        if (IsConnected)
        {
            try
            {
                Request("disconnect", timeoutMs: 2000);
            }
            catch (TmNativeException)
            {
            }
        }
        Drop("Соединение закрыто");
        ReconnectCount = 0;
    }
}

/// <summary>
/// The server answered a request with an error (as opposed to a lost link).
/// </summary>
internal sealed class TmServerRefusedException(string message) : TmNativeException(message);
