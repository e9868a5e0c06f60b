using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Native.Client;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Native.Api;

/// <summary>
/// The native client calls of the TM server. Each call goes to the server over the connection of its cid.
/// </summary>
public class TmNative
{
    private static readonly object EventsLock = new();
    private static readonly Dictionary<IntPtr, ManualResetEvent> Events = new();
    private static long _lastEvent;

    /// <summary>
    /// Frees a memory block handed out by the native library.
    /// </summary>
    public static void tmcFreeMemory(IntPtr memory)
    {
        if (memory != IntPtr.Zero)
            Marshal.FreeHGlobal(memory);
    }

    public int TmcConnect(string host, string server, string application, string user, string password,
        TmNativeCallback callback, IntPtr callbackParameter)
        => TmServerConnection.Open(server, application, user, password, callback, callbackParameter).Cid;

    public void TmcDisconnect(int cid) => TmServerConnection.Find(cid)?.Dispose();

    public bool TmcIsConnected(int cid) => TmServerConnection.Find(cid)?.IsConnected == true;

    public string TmcGetConnectionErrorText(int cid) => TmServerConnection.Find(cid)?.ErrorText ?? string.Empty;

    public uint TmcReconnectCount(int cid) =>
        TmServerConnection.Find(cid) is { IsConnected: true } c ? c.ReconnectCount : 0;

    public void TmcUpdateConnection(int cid)
    {
        if (TmcIsConnected(cid))
            Call(cid, "time");
    }

    /// <summary>
    /// Server time (UTC), or null without a link.
    /// </summary>
    public DateTime? TmcSystemTimeUtc(int cid)
    {
        if (!TmcIsConnected(cid)) return null;
        try
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(Call(cid, "time")["utc"]!.GetValue<long>()).UtcDateTime;
        }
        catch (TmNativeException)
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the server's local time as "dd.MM.yyyy HH:mm:ss" (zero-terminated) into time.
    /// </summary>
    public bool TmcSystemTime(int cid, ref byte[] time, IntPtr tmStruct)
    {
        var utc = TmcSystemTimeUtc(cid);
        if (utc == null) return false;
        var text = Encoding.ASCII.GetBytes(utc.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"));
        if (time == null || time.Length < text.Length + 1) time = new byte[text.Length + 1];
        Array.Clear(time);
        Array.Copy(text, time, text.Length);
        return true;
    }

    public int TmcGetServerFeature(int cid, uint feature) =>
        Call(cid, "feature", new JsonObject { ["feature"] = feature })["value"]!.GetValue<int>();

    /// <summary>
    /// The configuration service handle of a connection is the connection itself.
    /// </summary>
    public IntPtr TmcGetCfsHandle(int cid) => TmcIsConnected(cid) ? new IntPtr(cid) : IntPtr.Zero;

    public bool CfsGetComputerInfo(IntPtr cfsHandle, ref TmNativeDefs.ComputerInfoS info, out uint errCode,
        ref byte[] errBuf, uint maxErrs)
    {
        errCode = 0;
        try
        {
            var result = Call(cfsHandle.ToInt32(), "computerinfo");
            info.Acp = result["acp"]!.GetValue<uint>();
            info.Oemcp = result["oemcp"]!.GetValue<uint>();
            info.UptimeSec = result["uptime"]!.GetValue<uint>();
            info.ComputerName = result["name"]!.GetValue<string>();
            info.CfsVersion = result["version"]!.GetValue<string>();
            return true;
        }
        catch (TmNativeException e)
        {
            errCode = 1;
            var text = Encoding.UTF8.GetBytes(e.Message);
            if (errBuf != null)
                Array.Copy(text, errBuf, Math.Min(text.Length, Math.Min(errBuf.Length, (int)maxErrs) - 1));
            return false;
        }
    }

    /// <summary>
    /// UTC unix seconds to local unix seconds.
    /// </summary>
    public long UxGmTime2UxTime(long uxGmTime)
    {
        var utc = DateTimeOffset.FromUnixTimeSeconds(uxGmTime).UtcDateTime;
        return uxGmTime + (long)TimeZoneInfo.Local.GetUtcOffset(utc).TotalSeconds;
    }

    /// <summary>
    /// Local unix seconds to UTC unix seconds.
    /// </summary>
    public long UxTime2UxGmTime(long uxTime)
    {
        var local = DateTime.SpecifyKind(DateTimeOffset.FromUnixTimeSeconds(uxTime).UtcDateTime, DateTimeKind.Unspecified);
        return uxTime - (long)TimeZoneInfo.Local.GetUtcOffset(local).TotalSeconds;
    }

    public bool TmcSetTimedValuesUnion(int cid, uint count, TmNativeDefs.TTimedValueAndFlagsUnion[] values)
    {
        var list = new JsonArray();
        foreach (var v in values.Take((int)count))
        {
            var isAnalog = (v.Vf.Type & 0x80) != 0;
            double value = !isAnalog ? v.Vf.Value.Uchar & 1
                : (v.Vf.Type & 0x40) != 0 ? v.Vf.Value.Flt
                : v.Vf.Value.Ulong;
            list.Add(new JsonObject
            {
                ["type"] = isAnalog ? "analog" : "status",
                ["ch"] = (int)v.Vf.Adr.Ch,
                ["rtu"] = (int)v.Vf.Adr.RTU,
                ["point"] = (int)v.Vf.Adr.Point,
                ["value"] = value,
                ["invalid"] = v.Vf.Flags != 0,
                ["time"] = v.Xt.Sec == 0 ? 0 : UxTime2UxGmTime(v.Xt.Sec) * 1000 + v.Xt.Ms,
            });
        }
        Call(cid, "timedvalues", new JsonObject { ["values"] = list });
        return true;
    }

    /// <summary>
    /// Creates an event handle (not signalled).
    /// </summary>
    public IntPtr PlatformCreateEvent()
    {
        lock (EventsLock)
        {
            var handle = new IntPtr(++_lastEvent);
            Events[handle] = new ManualResetEvent(false);
            return handle;
        }
    }

    public bool PlatformSetEvent(IntPtr handle)
    {
        lock (EventsLock)
        {
            if (!Events.TryGetValue(handle, out var e)) return false;
            return e.Set();
        }
    }

    /// <summary>
    /// Waits up to timeoutMs for the event; true when it is signalled.
    /// </summary>
    public bool PlatformWaitForSingleObject(IntPtr handle, int timeoutMs)
    {
        ManualResetEvent e;
        lock (EventsLock)
        {
            if (!Events.TryGetValue(handle, out e))
            {
                Thread.Sleep(timeoutMs);
                return false;
            }
        }
        return e.WaitOne(timeoutMs);
    }

    /// <summary>
    /// Any request of the native API by its name, with its arguments; the answer's result.
    /// </summary>
    internal JsonObject Call(int cid, string op, JsonObject args = null, int timeoutMs = 10000)
        => TmServerConnection.Get(cid).Request(op, args, timeoutMs);

    internal static void OnStopRequested(Action action) => TmServerConnection.StopRequested += action;
}
