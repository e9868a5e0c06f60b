using System.Text;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Native.Api;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Helpers;

/// <summary>
/// The TM server calls of a task or a client: library start, task registration and stop event,
/// connections, server time, users and passwords, SQL credentials, task configuration, MQTT, logging.
/// </summary>
public static partial class Tms
{
    private static readonly TmNative NativeImpl = new();
    private static string _user = string.Empty;
    private static string _password = string.Empty;
    private static IntPtr _stopEventHandle;
    private static bool _isInitialized;
    private static bool _isDebug = true;

    /// <summary>
    /// The raw native calls.
    /// </summary>
    public static TmNative Native => NativeImpl;

    /// <summary>
    /// A callback that ignores every datagram.
    /// </summary>
    public static readonly TmNativeCallback EmptyTmCallbackDelegate = (_, _, _) => { };

    public static void InitNativeLibrary() => InitNativeLibrary(true, true);

    /// <summary>
    /// Starts the native library once per process. printDebug turns debug output on.
    /// </summary>
    public static void InitNativeLibrary(bool printDebug, bool isClient)
    {
        if (_isInitialized) return;
        _isInitialized = true;
        _isDebug = printDebug;
        TmNative.OnStopRequested(() =>
        {
            if (_stopEventHandle != IntPtr.Zero) NativeImpl.PlatformSetEvent(_stopEventHandle);
        });
    }

    /// <summary>
    /// Registers this process as a task of the server; returns its global id and the event the server
    /// signals to stop it.
    /// </summary>
    public static (uint, IntPtr) RegisterOikTaskProcess()
    {
        if (!_isInitialized) InitNativeLibrary();
        if (_stopEventHandle == IntPtr.Zero)
            _stopEventHandle = NativeImpl.PlatformCreateEvent();
        return ((uint)Environment.ProcessId, _stopEventHandle);
    }

    /// <summary>
    /// True when the stop event is signalled within the wait.
    /// </summary>
    public static bool StopEventSignalDuringWait(IntPtr stopEventHandle, int waitMs = 1000)
        => NativeImpl.PlatformWaitForSingleObject(stopEventHandle, waitMs);

    /// <summary>
    /// The user and password of the next connections.
    /// </summary>
    public static void SetUserCredentials(string user, string password)
    {
        _user = user ?? string.Empty;
        _password = password ?? string.Empty;
    }

    public static int Connect(string host, string tmServer, string applicationName)
        => Connect(host, tmServer, applicationName, EmptyTmCallbackDelegate);

    /// <summary>
    /// Opens a connection to a TM server with the credentials of SetUserCredentials; returns its id
    /// (the link may come later: GetReconnectCount, GetConnectionErrorText). With isEncodedCredentials
    /// the host argument carries host, user and password (EncodeCredentials), and the result is 0 when
    /// the connection was not made.
    /// </summary>
    public static int Connect(string host, string tmServer, string applicationName, TmNativeCallback callback,
        IntPtr callbackParameter = default, bool isEncodedCredentials = false)
    {
        var (user, password) = (_user, _password);
        if (isEncodedCredentials)
            (host, user, password) = DecodeCredentials(host);
        var cid = NativeImpl.TmcConnect(host, tmServer, applicationName, user, password, callback, callbackParameter);
        if (!isEncodedCredentials || NativeImpl.TmcIsConnected(cid))
            return cid;
        PrintError(NativeImpl.TmcGetConnectionErrorText(cid));
        NativeImpl.TmcDisconnect(cid);
        return 0;
    }

    /// <summary>
    /// Connection of a task with its callback. The callback filters ask for the datagrams the task wants;
    /// the stand-in sends every datagram of the connection.
    /// </summary>
    public static int ConnectExplicit(string host, string tmServer, string applicationName, TmNativeCallback callback,
        IntPtr callbackParameter, int filterCount = 0, int[] filterTypes = null, int[] filterFlags = null,
        bool enableMqtt = false)
        => Connect(host, tmServer, applicationName, callback, callbackParameter);

    /// <summary>
    /// Connection to a Delta (trace) server.
    /// </summary>
    public static int DeltaConnect(string encodedCredentials, string deltaServer, string applicationName,
        TmNativeCallback callback, IntPtr callbackParameter)
        => Connect(encodedCredentials, deltaServer, applicationName, callback, callbackParameter, true);

    /// <summary>
    /// Host, user and password in one string, as Connect(..., isEncodedCredentials: true) takes them.
    /// </summary>
    public static string EncodeCredentials(string host, string user, string password)
        => Convert.ToBase64String(Encoding.UTF8.GetBytes($"{host}\n{user}\n{password}"));

    private static (string, string, string) DecodeCredentials(string encoded)
    {
        try
        {
            var parts = Encoding.UTF8.GetString(Convert.FromBase64String(encoded)).Split('\n');
            return (parts[0], parts.ElementAtOrDefault(1) ?? "", parts.ElementAtOrDefault(2) ?? "");
        }
        catch (FormatException)
        {
            return (encoded, _user, _password);
        }
    }

    public static void Disconnect(int cid) => NativeImpl.TmcDisconnect(cid);

    /// <summary>
    /// Disconnects a task that opened no SQL connection.
    /// </summary>
    public static void TerminateWithoutSql(int cid) => Disconnect(cid);

    public static bool IsConnected(int cid) => NativeImpl.TmcIsConnected(cid);

    public static string GetConnectionErrorText(int cid) => NativeImpl.TmcGetConnectionErrorText(cid);

    /// <summary>
    /// Number of (re)connections of the link; 0 while there is no link.
    /// </summary>
    public static uint GetReconnectCount(int cid) => NativeImpl.TmcReconnectCount(cid);

    public static void UpdateConnection(int cid) => NativeImpl.TmcUpdateConnection(cid);

    /// <summary>
    /// The server's time (local), or null without a link.
    /// </summary>
    public static DateTime? GetSystemTime(int cid) => NativeImpl.TmcSystemTimeUtc(cid)?.ToLocalTime();

    public static string GetSystemTimeString(int cid)
        => GetSystemTime(cid)?.ToString("dd.MM.yyyy HH:mm:ss") ?? string.Empty;

    public static string GetUserName(int cid, int userId)
    {
        try
        {
            return NativeImpl.Call(cid, "username", new JsonObject { ["userId"] = userId })["name"]!.GetValue<string>();
        }
        catch (TmNativeException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Name of the archive (RB) server linked to a TM server.
    /// </summary>
    public static string GetLinkedRbServerName(int cid, string tmServer)
        => NativeImpl.Call(cid, "sqlcredentials", new JsonObject { ["server"] = tmServer })["rbServer"]!.GetValue<string>();

    /// <summary>
    /// The database login and password set on the server, if any.
    /// </summary>
    public static bool TryGetSqlUsernamePassword(int cid, string tmServer, out string username, out string password)
    {
        username = password = string.Empty;
        try
        {
            var result = NativeImpl.Call(cid, "sqlcredentials", new JsonObject { ["server"] = tmServer });
            username = result["user"]?.GetValue<string>() ?? string.Empty;
            password = result["password"]?.GetValue<string>() ?? string.Empty;
            return !string.IsNullOrEmpty(username);
        }
        catch (TmNativeException e)
        {
            PrintError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Opens the server's SQL redirector; returns the local port of the database.
    /// </summary>
    public static int OpenSqlRedirector(int cid)
        => NativeImpl.Call(cid, "sqlcredentials")["port"]!.GetValue<int>();

    public static void CloseSqlRedirector(int cid)
    {
    }

    /// <summary>
    /// Downloads the task configuration number index of an application into a temporary file.
    /// </summary>
    public static bool TryDownloadTaskConfiguration(int cid, string applicationName, int index, out string path)
    {
        path = string.Empty;
        try
        {
            var result = NativeImpl.Call(cid, "taskconfig", new JsonObject { ["app"] = applicationName, ["index"] = index });
            var dir = Path.Combine(Path.GetTempPath(), "oik-task-config");
            Directory.CreateDirectory(dir);
            path = Path.Combine(dir, $"{applicationName}.{index}.{Environment.ProcessId}.cfg");
            File.WriteAllText(path, result["content"]!.GetValue<string>());
            return true;
        }
        catch (Exception e) when (e is TmNativeException or IOException)
        {
            PrintError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// True when the user and password are valid on the server.
    /// </summary>
    public static bool CheckUserCredentials(int cid, string user, string password)
    {
        try
        {
            return NativeImpl.Call(cid, "checkcredentials", new JsonObject { ["user"] = user, ["password"] = password })
                ["valid"]!.GetValue<bool>();
        }
        catch (TmNativeException)
        {
            return false;
        }
    }

    /// <summary>
    /// Sets a user's new password; false with the server's error text when refused.
    /// </summary>
    public static (bool, string) ChangeUserPassword(int cid, string user, string password)
    {
        try
        {
            NativeImpl.Call(cid, "changepassword", new JsonObject { ["user"] = user, ["password"] = password });
            return (true, string.Empty);
        }
        catch (TmNativeException e)
        {
            PrintError(e.Message);
            return (false, e.Message);
        }
    }

    public static void PrintDebug(string message)
    {
        if (_isDebug) Print("DBG", message);
    }

    public static void PrintMessage(string message) => Print("MSG", message);

    public static void PrintError(string message) => Print("ERR", message);

    private static void Print(string level, string message)
        => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message?.TrimEnd('\n')}");
}
