/*
 * Connects the web admin to a native service over named pipes, turns native callbacks into
 * event-bus messages, and watches the link for reconnects. A base class owns the connection id, a
 * reconnect poll that runs once a minute, and the callback plumbing. Two subclasses add their own
 * API object and trace handling. Each subclass routes native callbacks through a shared delegate
 * into its handler. The handler queues trace payloads, and an UpdateService drains the queue into
 * parsed trace events. Tracing must be started through the Start methods before queued data flows,
 * and the Stop methods clear what is left.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Services;

/// <summary>
/// Subclasses must call Initialize and get true before Cid, the API objects or tracing are used,
/// since those are only set on success.
/// </summary>
public abstract class TmConnection : ITmConnection
{
    private PeriodicTimer? _reconnectTimer;
    protected int ReconnectCount;
    protected IEventBus _eventBus;

    protected TmConnection(IEventBus eventBus)
    {
        _eventBus = eventBus;
        ReconnectCount = 0;
        // Keeping the callback delegate in a property keeps it referenced for the whole connection
        // lifetime, so the garbage collector cannot collect a delegate that native code still
        // calls.
        CallbackDelegate = OnCallback;
    }

    public abstract Task<bool> Initialize(string pipeName, string encodedCredentials);

    protected static string TaskName => "<Oik-Webadmin>";

    /// <summary>
    /// Cached delegate for traces
    /// </summary>
    public TmNativeCallback CallbackDelegate { get; }

    /// <summary>
    /// Connection id
    /// </summary>
    public int Cid { get; protected set; }


    /// <summary>
    /// Number of running scripts
    /// </summary>
    public int ReferenceCount { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether the connection is connected
    /// </summary>
    public bool IsConnected => ReconnectCount > 0;

    /// <summary>
    /// Handles a reconnection
    /// </summary>
    protected virtual Task OnReconnected()
    {
        // noop
        return Task.CompletedTask;
    }

    private void OnCallback(int callbackSize, nint callbackBuf, nint callbackParam)
    {
        var managedBuffer = new byte[callbackSize];
        // The handler and the trace queues keep the bytes after the callback returns, so they get
        // a managed copy rather than the native pointer.
        Marshal.Copy(callbackBuf, managedBuffer, 0, callbackSize);
        HandleCallbackDelegate(managedBuffer);
    }

    /// <summary>
    /// Subclass constructors replace this no-op after the base constructor has set
    /// CallbackDelegate, so callbacks arriving before that are dropped.
    /// </summary>
    protected Action<byte[]> HandleCallbackDelegate = _ =>
    {
        // noop
    };

    // turns out that tasks can't be resurrected after a disconnect
    // so we have to do this, which is sad
    protected async void RunReconnectTimer()
    {
        // The first pass runs immediately, before any wait. Example: native count 0 publishes
        // disconnected on every tick. A first 1 stores it and publishes connected without
        // OnReconnected. A later 2 runs OnReconnected and then publishes connected. An unchanged
        // nonzero count publishes nothing.
        _reconnectTimer = new PeriodicTimer(TimeSpan.FromMinutes(1));
        bool moveNext;
        do
        {
            var currentCount = Tms.GetReconnectCount(Cid);
            if (currentCount != 0 && currentCount != ReconnectCount)
            {
                ReconnectCount = (int)currentCount;
                if (currentCount != 1) await OnReconnected();
                _eventBus.Publish(new TmsConnectionStateChanged(Cid, true));
            }
            else if (currentCount == 0)
            {
                ReconnectCount = 0;
                _eventBus.Publish(new TmsConnectionStateChanged(Cid, false));
            }

            // Disposing the timer makes WaitForNextTickAsync return false, which ends this loop.
            moveNext = await _reconnectTimer.WaitForNextTickAsync();
        } while (moveNext);
    }

    /// <summary>
    /// Increases the reference count
    /// Usually called when a script is started or run
    /// </summary>
    public void IncreaseRefCount()
    {
        ReferenceCount++;
    }

    /// <summary>
    /// Decreases the reference count
    /// Usually called when a script is canceled or finishes
    /// </summary>
    public void DecreaseRefCount()
    {
        // The count never drops below zero, so extra decrements are ignored.
        if (ReferenceCount > 0)
            ReferenceCount--;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        Dispose(false);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The timer is disposed before disconnecting, so the reconnect loop ends rather than
        // polling a closed connection id.
        _reconnectTimer?.Dispose();
        Tms.Disconnect(Cid);
    }

    protected virtual ValueTask DisposeAsyncCore()
    {
        Dispose(false);
        return ValueTask.CompletedTask;
    }
}

public class TmsConnection : TmConnection, ITmsConnection
{
    public ITmsApi TmsApi { get; private set; } = null!;
    public TmUserInfo UserInfo { get; private set; } = null!;

    public string PipeName { get; private set; } = string.Empty;
    private readonly ConcurrentQueue<byte[]> _traceBuf = new();
    private readonly UpdateService _updateService;

    public TmsConnection(IEventBus eventBus) : base(eventBus)
    {
        HandleCallbackDelegate = HandleTmsCallback;
        _updateService = new UpdateService(TimeSpan.FromMilliseconds(500), ParseTraceBuf);
    }

    public override async Task<bool> Initialize(string pipeName, string encodedCredentials)
    {
        // The blocking native connect runs on the thread pool. A result of 0 means no connection
        // was made.
        var tmCid = await Task.Run(() =>
            Tms.Connect(encodedCredentials, pipeName, TaskName, CallbackDelegate, IntPtr.Zero, true));
        if (tmCid == 0)
            return false;

        try
        {
            var userInfo = await Task.Run(() => Tms.GetUserInfo(tmCid, pipeName));
            // On every failure path the native connection is closed before returning false, and
            // none of the properties are assigned.
            if (userInfo == null)
            {
                Tms.Disconnect(tmCid);
                return false;
            }
            var api = new Tm.Api.TmsApi();
            api.SetCid(tmCid);
            Cid = tmCid;
            TmsApi = api;
            UserInfo = userInfo;
            PipeName = pipeName;
            // Started without awaiting. The loop runs for the connection's lifetime until the
            // timer is disposed.
            RunReconnectTimer();
            return true;
        }
        catch (TmNativeException)
        {
            Tms.Disconnect(tmCid);
            return false;
        }
    }

    public async Task StartTrace(int channel, int rtu, int point, TmType tmType, TmTraceTypes filterType)
    {
        // Polling starts before the tracer so that payloads arriving right away are drained.
        _updateService.Start();
        await TmsApi.StartTmAddrTracer(channel, rtu, point, tmType, filterType);
    }

    public async Task StopTrace(int channel, int rtu, int point, TmType tmType)
    {
        // Polling is stopped first, then the tracer, and the queue is cleared last, so leftovers
        // from this address are not published on a later start.
        await _updateService.StopAsync();

        await TmsApi.StopTmAddrTracer(channel, rtu, point, tmType);
        _traceBuf.Clear();
    }

    public async Task RestartTrace(int channel, int rtu, int point, TmType tmType, TmTraceTypes filterType)
    {
        await _updateService.StopAsync();

        await TmsApi.StopTmAddrTracer(channel, rtu, point, tmType);
        _updateService.Start();
        await TmsApi.StartTmAddrTracer(channel, rtu, point, tmType, filterType);
    }

    /// <summary>
    /// Only the user info is refreshed. A native failure keeps the previous value.
    /// </summary>
    protected override async Task OnReconnected()
    {
        try
        {
            var userInfo = await Task.Run(() => Tms.GetUserInfo(Cid, PipeName));
            UserInfo = userInfo;
        }
        catch (TmNativeException)
        {
            // noop
        }
    }

    /// <summary>
    /// The first two or three bytes select the kind of message. Other prefixes are ignored, and
    /// trace payloads are queued without their two-byte prefix.
    /// </summary>
    private void HandleTmsCallback(byte[] buf)
    {
        // ELA?
        if (buf[0] is 69 && buf[1] is 76 && buf[2] is 65)
        {
            _eventBus.Publish(new TmEventAcked());
            return;
        }

        // CF?
        if (buf[0] is 67 && buf[1] is 70)
        {
            _eventBus.Publish(new TmConfigurationChanged());
            return;
        }

        // TR?
        if (buf[0] is 84 && buf[1] is 82)
        {
            _traceBuf.Enqueue(buf[2..]);
        }
    }

    private Task ParseTraceBuf()
    {
        if (!_traceBuf.Any())
            return Task.CompletedTask;

        // Items are dequeued one by one. Anything enqueued afterwards waits for the next tick.
        var items = new List<byte[]>();
        // Draining into a list fixes the batch, so the deferred Select below parses only these
        // items when a subscriber enumerates the event.
        while (_traceBuf.TryDequeue(out var item))
            items.Add(item);
        var traceMessages = items.Select(ParseTraceDatagram);

        _eventBus.Publish(new TmsTraceMessageEvent(traceMessages));

        return Task.CompletedTask;
    }

    private TmsTraceMessage ParseTraceDatagram(byte[] bytes)
    {
        var text = TmNativeUtil.BytesToString(bytes, null);
        // Splits at the first ';' only. Example: "3;link up" gives type 3 and "link up". "abc" or
        // "3;" leaves fewer than two parts and gives the unknown message. A prefix that is not a
        // byte keeps type Other.
        var parts = text.Split(";", 2, StringSplitOptions.RemoveEmptyEntries);
        var type = TmTraceTypes.Other;
        if (parts.Length < 2)
            return new TmsTraceMessage(type, "Unknown trace message");

        if (byte.TryParse(parts[0], out var intType))
            type = (TmTraceTypes)intType;

        return new TmsTraceMessage(type, parts[1]);
    }
}

public class DeltaConnection : TmConnection, IDeltaConnection
{
    public IDeltaApi DeltaApi { get; private set; } = null!;

    public string PipeName { get; private set; } = string.Empty;
    private readonly Regex _messageRegex = new(@"\[(\d{4}\.\d{2}\.\d{2}\s\d{2}:\d{2}:\d{2}\.\d{3})]\s(.*)",
        RegexOptions.Compiled);
    private readonly Regex _binaryStartRegex = new(@"[A-Za-z]:\s{2}", RegexOptions.Compiled);

    private readonly ConcurrentQueue<byte[]> _traceBuf = new();
    private readonly UpdateService _updateService;
    private bool _tracerRegistered;

    public DeltaConnection(IEventBus eventBus) : base(eventBus)
    {
        HandleCallbackDelegate = HandleDeltaCallback;
        _updateService = new UpdateService(TimeSpan.FromMilliseconds(500), ParseTraceBuf);
    }

    public override async Task<bool> Initialize(string pipeName, string encodedCredentials)
    {
        // The pipe name is prefixed with "dnt$" for the native connect, while PipeName keeps the
        // unprefixed value.
        var deltaCid = await Task.Run(() =>
            Tms.DeltaConnect(encodedCredentials, $"dnt${pipeName}", TaskName, CallbackDelegate, IntPtr.Zero));
        if (deltaCid == 0)
            return false;

        var api = new Tm.Api.DeltaApi();
        api.SetCid(deltaCid);
        Cid = deltaCid;
        DeltaApi = api;
        PipeName = pipeName;
        // Unlike TmsConnection, a successful Delta initialization counts as one reference.
        IncreaseRefCount();
        RunReconnectTimer();
        return true;
    }

    public async Task StartTraceComponent(DeltaComponent component, DeltaTraceTypes type)
    {
        _updateService.Start();
        await DeltaApi.RegisterTracer();
        // The flag records registration so RestartTraceComponent does nothing before a start and
        // after a stop.
        _tracerRegistered = true;
        await DeltaApi.TraceComponent(component, type);
    }

    public async Task StopTrace()
    {
        await _updateService.StopAsync();
        await DeltaApi.StopTrace();
        await DeltaApi.UnRegisterTracer();
        _tracerRegistered = false;
        _traceBuf.Clear();
    }

    public async Task RestartTraceComponent(DeltaComponent component, DeltaTraceTypes type)
    {
        if (!_tracerRegistered) return;

        // The restart keeps the tracer registered and only stops and re-issues the component
        // trace.
        await _updateService.StopAsync();
        await DeltaApi.StopTrace();
        _updateService.Start();
        await DeltaApi.TraceComponent(component, type);
    }

    private void HandleDeltaCallback(byte[] buf)
    {
        // TR?
        if (buf[0] == 'T' && buf[1] == 'R')
        {
            // just in case
            if (buf[2] >= '0' && buf[2] <= '9')
                _traceBuf.Enqueue(buf[2..]);
        }
    }

    private Task ParseTraceBuf()
    {
        var items = new List<byte[]>();
        while (_traceBuf.TryDequeue(out var item))
            items.Add(item);
        if (items.Count == 0) return Task.CompletedTask;

        // item[0] is the type digit, and item[2..] skips it and the byte after it. Null results
        // are filtered out lazily when the event is enumerated.
        var msgs = items
            .Select(item => ParseDeltaTraceDatagram(item[0], item[2..]))
            .Where(msg => msg != null)!;

        _eventBus.Publish(new DeltaTraceMessageEvent(msgs));

        return Task.CompletedTask;
    }

    private DeltaTraceMessage? ParseDeltaTraceDatagram(byte type, byte[] buf)
    {
        // Carriage returns, line feeds and tabs are turned into spaces in place, up to the first
        // zero byte, so the text and the regexes see a single line.
        for (var i = 0; buf[i] != 0; i++)
        {
            if (buf[i] is 13 or 10 or 9)
                buf[i] = 32;
        }

        var text = TmNativeUtil.BytesToString(buf);

        // we're ignoring this trace type
        if (text == "!OF!") return null;

        string time, message, binary;

        if (text.Contains("..."))
        {
            // E.g: -> "[2024.05.16 03:52:06.888] Delta::Echo.Init {Entry}..{Echo.Init 2024.05.16 03:52:06.884}.."
            var binaryStart = text.IndexOf("...", StringComparison.Ordinal) + 4;
            // The string index is used as a byte offset into buf. Example: buf of length 20 with
            // "..." at 10 gives start 14 and count 5, so bytes 14 to 18 are shown as hex pairs
            // separated by spaces.
            binary = BitConverter.ToString(buf, binaryStart, buf.Length - (binaryStart + 1)).Replace('-', ' ');
            var msg = text.Split("...").First();
            var match = _messageRegex.Match(msg);
            time = match.Groups[1].Value;
            message = match.Groups[2].Value;
        }
        else
        {
            // E.g: -> "[2024.05.16 10:55:15.273] Binary data: N:  0x00 0x14 0..."
            var binaryDataStart = _binaryStartRegex.Match(text).Index;
            if (binaryDataStart == 0)
            {
                var match = _messageRegex.Match(text);
                binary = string.Empty;
                time = match.Groups[1].Value;
                message = match.Groups[2].Value;
            }
            else
            {
                // Skips the letter, the colon and one more character for the binary part. The
                // header kept for the regex ends with the marker letter. If the regex fails, time
                // and message are empty strings.
                binary = text[(binaryDataStart + 3)..].Trim(' ');
                var match = _messageRegex.Match(text[..(binaryDataStart + 1)]);
                time = match.Groups[1].Value;
                message = match.Groups[2].Value;
            }
        }

        // Digits 7 to 9 pass the callback filter but map to -1 here.
        var msgType = type switch
        {
            (byte)'0' => DeltaTraceMessageTypes.Entry,
            (byte)'1' => DeltaTraceMessageTypes.ExecScreen,
            (byte)'2' => DeltaTraceMessageTypes.DebugScreen,
            (byte)'3' => DeltaTraceMessageTypes.DebugInformationScreen,
            (byte)'4' => DeltaTraceMessageTypes.Out,
            (byte)'5' => DeltaTraceMessageTypes.PowerFlowMessage,
            (byte)'6' => DeltaTraceMessageTypes.AdditionalTraceInformation,
            _ => (DeltaTraceMessageTypes)(-1)
        };

        return new DeltaTraceMessage(msgType, time, message, binary);
    }

    protected override void Dispose(bool disposing)
    {
        // Only the synchronous path disposes the update service here. The async path disposes it
        // in DisposeAsyncCore before the base cleanup.
        if (disposing) _updateService.Dispose();

        base.Dispose(disposing);
    }

    protected override async ValueTask DisposeAsyncCore()
    {
        await _updateService.DisposeAsync();
        await base.DisposeAsyncCore();
    }
}
