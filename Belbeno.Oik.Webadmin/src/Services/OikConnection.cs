/*
 * Holds one user's session against a host: logging in opens a native connection whose id backs a
 * CfsApi, loads the computer, master service tree and licence information, and publishes
 * AuthStateChanged. TMS and Delta connections to individual servers are shared by pipe name and
 * counted, and an unused one is closed after a delay. Backup and restore jobs run as tasks that
 * report through a native callback into ExecutionLog and BackupRestoreProgress. Logging out, or
 * disposing, closes every server connection and resets the session state, so DoLoginAsync must
 * succeed before the CfsApi calls reach a server.
 */
using System.Runtime.InteropServices;
using System.Text;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Interfaces.CfsDefs;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Services;

/// <summary>
/// The user's connection to the master service of a host (its configuration service, CfsApi), with the TMS and
/// Delta connections of its servers keyed by pipe name, and the backup and restore jobs.
/// </summary>
public class OikConnection : IOikConnection
{
    /// <summary>Where the backups are kept (per software key, then per server pipe).</summary>
    public const string BackupsPath = "staticfiles";

    /// <summary>
    /// The task name this client gives when it connects.
    /// </summary>
    private const string TaskName = "<Oik-Webadmin>";

    private readonly IEventBus _eventBus;
    private readonly ILogger<OikConnection> _logger;
    private readonly IUserContext _userContext;
    /// <summary>
    /// Keyed by pipe name; each entry is shared by every page that added it.
    /// </summary>
    private readonly Dictionary<string, TmsConnection> _tmsConnections = new();
    private readonly Dictionary<string, DeltaConnection> _deltaConnections = new();
    /// <summary>
    /// Cache of access mask descriptors by program name, cleared at logout.
    /// </summary>
    private readonly Dictionary<string, AccessMasksDescriptor> _accessDescriptors = new();
    private readonly TmNativeCallback _callback;
    /// <summary>
    /// Id of the native connection; 0 means not connected.
    /// </summary>
    private int _cid;
    /// <summary>
    /// Kept so ReLoginAsync can connect again with the same credentials.
    /// </summary>
    private string _password = string.Empty;

    public OikConnection(IEventBus eventBus, IUserContext userContext, ILogger<OikConnection> logger)
    {
        _eventBus = eventBus;
        _userContext = userContext;
        _logger = logger;
        // kept in a field: the native layer holds the delegate while the connection lives
        _callback = (_, _, _) => { };
        // Until a login succeeds, CfsApi runs on connection id 0; DoLogoutAsync returns it to this
        // state.
        CfsApi = new CfsApi(0);
    }

    public ComputerInfo ComputerInfo { get; private set; }
    public TmLicenseInfo LicenseInfo { get; private set; }
    public string EncodedCredentials { get; private set; } = string.Empty;
    /// <summary>
    /// True only with a connection id and while the native layer still reports it connected.
    /// </summary>
    public bool IsConnected => _cid != 0 && Tms.IsConnected(_cid);
    public bool IsLoggedIn { get; private set; }
    public string Host { get; private set; } = string.Empty;
    public string Login { get; private set; } = string.Empty;
    public CfsApi CfsApi { get; private set; }
    public TmPasswordNeedsChangeResult PasswordNeedsChangeResult { get; private set; }
    public MSTreeNode MS_Root { get; private set; }
    public bool MasterServiceIsRunning => MasterServiceStatus == MasterServiceStatus.Running;
    public MasterServiceStatus MasterServiceStatus { get; private set; }
    public List<Task> BackupRestoreJobs { get; init; } = new();
    public List<string> ExecutionLog { get; init; } = new();
    /// <summary>
    /// Percent from 0 to 100, written by OnBackupRestoreCallback and by the restore job.
    /// </summary>
    public int BackupRestoreProgress { get; set; }
    public IEnumerable<TmServer> TmServers { get; private set; } = Enumerable.Empty<TmServer>();
    /// <summary>
    /// Host clock minus local clock: a host time of 12:00:05 read at local 12:00:00 gives +5
    /// seconds.
    /// </summary>
    public TimeSpan ClockDiff { get; private set; }

    /// <summary>
    /// Logs out first, so the previous host's server connections are closed before the new one
    /// opens; the blocking native connect runs on the thread pool.
    /// </summary>
    public async Task<(int ResultCode, string ErrorMessage)> DoLoginAsync(string host, string login = "", string password = "")
    {
        await DoLogoutAsync();
        var credentials = Tms.EncodeCredentials(host, login, password);
        var cid = await Task.Run(() => Tms.Connect(credentials, string.Empty, TaskName, _callback, IntPtr.Zero, true));
        // A connection id of 0 means the connect failed; no session state has been changed yet,
        // apart from the logout.
        if (cid == 0)
        {
            _logger.LogWarning("Login of {user} at {host} refused", login, host);
            return (-1, L.Login__Error_WrongCredentials);
        }

        _cid = cid;
        Host = host;
        Login = login;
        _password = password;
        EncodedCredentials = credentials;
        CfsApi = new CfsApi(cid);
        PasswordNeedsChangeResult = await Task.Run(() => Tms.CheckIfPasswordNeedsChange(cid));
        IsLoggedIn = true;
        // the user's view state for this user and host
        await _userContext.Initialize(login, host);
        await ReloadInfo();
        _eventBus.Publish(new AuthStateChanged());
        return (0, string.Empty);
    }

    /// <summary>
    /// Server connections are disposed before the main connection closes, since they were opened
    /// with its credentials.
    /// </summary>
    public async Task DoLogoutAsync()
    {
        foreach (var connection in _tmsConnections.Values) await connection.DisposeAsync();
        foreach (var connection in _deltaConnections.Values) await connection.DisposeAsync();
        _tmsConnections.Clear();
        _deltaConnections.Clear();
        _accessDescriptors.Clear();
        if (_cid != 0) Tms.Disconnect(_cid);
        // The event is published only when a session actually ended, so a logout at the start of
        // DoLoginAsync with no session emits nothing.
        var wasLoggedIn = IsLoggedIn;
        _cid = 0;
        CfsApi = new CfsApi(0);
        IsLoggedIn = false;
        ComputerInfo = null;
        MS_Root = null;
        LicenseInfo = null;
        TmServers = Enumerable.Empty<TmServer>();
        PasswordNeedsChangeResult = default;
        if (wasLoggedIn) _eventBus.Publish(new AuthStateChanged());
    }

    /// <summary>
    /// Signs in again with the last credentials, when the link was lost.
    /// </summary>
    public async Task ReLoginAsync()
    {
        // Host, Login and the password survive a logout, but the IsLoggedIn check stops a re-login
        // after an explicit logout.
        if (!IsLoggedIn || string.IsNullOrEmpty(Host)) return;
        await DoLoginAsync(Host, Login, _password);
    }

    /// <summary>
    /// The flags choose which parts to reload; a TmNativeException in one part skips the parts
    /// after it, so a failure reading the computer also leaves the tree and licence unchanged.
    /// </summary>
    public async Task ReloadInfo(bool computer = true, bool reloadConfigMonitors = true, bool license = true)
    {
        if (_cid == 0) return;
        try
        {
            if (computer)
            {
                ComputerInfo = await CfsApi.GetComputerInfo();
                ClockDiff = ComputerInfo.LocalTime - DateTime.Now;
                // Status is read from the host, not assumed from the last start or stop.
                MasterServiceStatus = await CfsApi.MasterServiceRunning() ? MasterServiceStatus.Running : MasterServiceStatus.Stopped;
                TmServers = await CfsApi.GetTmServers() ?? Enumerable.Empty<TmServer>();
            }
            if (reloadConfigMonitors)
            {
                var (root, error) = await CfsApi.LoadFullMSTree();
                MS_Root = root;
                // On failure MS_Root becomes null and the error is only logged.
                if (root == null) _logger.LogWarning("Master service tree not loaded: {error}", error);
            }
            if (license)
            {
                try
                {
                    // A licence failure is kept apart so the licence view can show the reason,
                    // while other failures fall to the outer handler.
                    LicenseInfo = await CfsApi.GetLicenseInfo();
                }
                catch (TmNativeException e)
                {
                    // the server refuses: no licence information, the reason shown instead
                    LicenseInfo = new TmLicenseInfo { Error = new LicenseInfoError { Value = e.Message } };
                }
            }
        }
        catch (TmNativeException e)
        {
            _logger.LogWarning("Reload of the server information failed: {message}", e.Message);
        }
    }

    public void InitiateBackup(string progName, string pipeName, bool withRetro)
    {
        // Backups go to staticfiles/<software key>/<pipe>; with no computer info the key segment
        // is empty, which Path.Combine skips.
        var directory = Path.Combine(BackupsPath, ComputerInfo?.SoftwareKeyID ?? string.Empty, pipeName);
        // The job is stored but not awaited; progress and the result arrive through
        // OnBackupRestoreCallback.
        BackupRestoreJobs.Add(CfsApi.SaveServerBackup(directory, progName, pipeName, withRetro, OnBackupRestoreCallback, IntPtr.Zero));
    }

    public void InitiateBackupRestoration(string progName, string pipeName, string filePath)
    {
        // Restore writes its own log lines and sets progress to 100 at the end, whether it
        // succeeded or not.
        BackupRestoreJobs.Add(Task.Run(async () =>
        {
            ExecutionLog.Add(L.BackupRestore__Log_BackupDeploymentStarted);
            var (success, error) = await CfsApi.RestoreMachineConfig(filePath);
            ExecutionLog.Add(success ? L.BackupRestore__Log_Success : error);
            BackupRestoreProgress = 100;
        }));
    }

    /// <summary>
    /// Saves the user base into the backups folder, with the password that restores it.
    /// </summary>
    public async Task<bool> BackupSecurity(string password)
    {
        // An empty password returns false without starting a backup.
        if (string.IsNullOrEmpty(password)) return false;
        // Only the log lines added during this backup are checked afterwards.
        var before = ExecutionLog.Count;
        await CfsApi.SaveServerBackup(Path.Combine(BackupsPath, ComputerInfo?.SoftwareKeyID ?? string.Empty), "msec",
            string.Empty, false, OnBackupRestoreCallback, IntPtr.Zero, password);
        return ExecutionLog.Skip(before).All(line => !line.StartsWith("E"));
    }

    /// <summary>
    /// Progress of a backup: "P&lt;percent&gt;", then "F&lt;file&gt;" when written or "E&lt;error&gt;".
    /// </summary>
    public void OnBackupRestoreCallback(int callbackSize, IntPtr callbackBuf, IntPtr callbackParam)
    {
        // The native buffer is copied into managed memory before decoding, and trailing NUL
        // characters are trimmed from the UTF-8 text.
        var bytes = new byte[callbackSize];
        Marshal.Copy(callbackBuf, bytes, 0, callbackSize);
        var text = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
        if (text.Length == 0) return;
        switch (text[0])
        {
            // "P42" sets progress to 42; a "P" line whose number does not parse, and any other
            // first letter, is ignored.
            case 'P' when int.TryParse(text[1..], out var percent):
                BackupRestoreProgress = percent;
                break;
            case 'F':
                ExecutionLog.Add(string.Format(L.BackupRestore__Log_UploadedTo, text[1..]));
                break;
            case 'E':
                ExecutionLog.Add(L.BackupRestore__Error_BackupRestoreFailed);
                ExecutionLog.Add(text[1..]);
                break;
        }
    }

    public async Task AddTmsConnection(string pipeName)
    {
        // A second request for the same pipe reuses the open connection and raises its count
        // instead of connecting again.
        if (_tmsConnections.TryGetValue(pipeName, out var existing))
        {
            existing.IncreaseRefCount();
            return;
        }
        var connection = new TmsConnection(_eventBus);
        // A connection that fails to initialize is disposed and not stored, so GetTmsConnection
        // then returns null.
        if (!await connection.Initialize(pipeName, EncodedCredentials))
        {
            await connection.DisposeAsync();
            return;
        }
        connection.IncreaseRefCount();
        _tmsConnections[pipeName] = connection;
    }

    public async Task AddDeltaConnection(string pipeName)
    {
        // Same reuse path as AddTmsConnection, for Delta connections.
        if (_deltaConnections.TryGetValue(pipeName, out var existing))
        {
            existing.IncreaseRefCount();
            return;
        }
        var connection = new DeltaConnection(_eventBus);
        if (!await connection.Initialize(pipeName, EncodedCredentials))
        {
            await connection.DisposeAsync();
            return;
        }
        _deltaConnections[pipeName] = connection;
    }

    /// <summary>
    /// Null when no connection for the pipe is stored.
    /// </summary>
    public ITmsConnection GetTmsConnection(string pipeName) => _tmsConnections.GetValueOrDefault(pipeName);

    public IDeltaConnection GetDeltaConnection(string pipeName) => _deltaConnections.GetValueOrDefault(pipeName);

    public void RemoveTmsConnection(string pipeName) => Release(_tmsConnections, pipeName);

    public void RemoveDeltaConnection(string pipeName) => Release(_deltaConnections, pipeName);

    /// <summary>
    /// A connection nobody uses any more is closed a while later, so that a page still finishing its
    /// requests on it (or a page opened again) does not find it gone.
    /// </summary>
    private static void Release<T>(Dictionary<string, T> connections, string pipeName) where T : TmConnection
    {
        // With a count of 2 the release leaves 1 and the connection stays; at 1 it drops to 0 and
        // disposal is scheduled after ReleaseDelay.
        if (!connections.TryGetValue(pipeName, out var connection)) return;
        connection.DecreaseRefCount();
        if (connection.ReferenceCount > 0) return;
        _ = Task.Delay(ReleaseDelay).ContinueWith(_ =>
        {
            lock (connections)
            {
                // Rechecked after the delay: if the pipe was added again (count above 0) or its
                // entry now holds another connection, nothing is removed.
                if (connection.ReferenceCount > 0 || !connections.TryGetValue(pipeName, out var current) || current != connection)
                    return;
                connections.Remove(pipeName);
            }
            // Disposed outside the lock, after the entry is gone.
            connection.Dispose();
        });
    }

    /// <summary>
    /// How long an unused server connection stays open before it is closed.
    /// </summary>
    private static readonly TimeSpan ReleaseDelay = TimeSpan.FromSeconds(30);

    public async Task StartMasterService()
    {
        // The status is taken from what the call returns, not assumed from the request.
        MasterServiceStatus = await CfsApi.MasterServiceRunning(true) ? MasterServiceStatus.Running : MasterServiceStatus.Stopped;
        _eventBus.Publish(new MasterServiceStateChanged());
    }

    public async Task StopMasterService()
    {
        MasterServiceStatus = await CfsApi.MasterServiceRunning(false) ? MasterServiceStatus.Running : MasterServiceStatus.Stopped;
        _eventBus.Publish(new MasterServiceStateChanged());
    }

    public TraceProcessControlResult RestartProcess(ITmServerTraceable process) =>
        ControlProcess(() => CfsApi.PmonRestartProcess(process.DisplayName));

    public TraceProcessControlResult StopProcess(ITmServerTraceable process) =>
        ControlProcess(() => CfsApi.PmonStopProcess(process.DisplayName));

    /// <summary>
    /// Waits for the action to finish; a TmNativeException becomes a failed result with its
    /// message, while other exceptions pass through.
    /// </summary>
    private static TraceProcessControlResult ControlProcess(Func<Task> action)
    {
        try
        {
            action().GetAwaiter().GetResult();
            return new TraceProcessControlResult { Success = true };
        }
        catch (TmNativeException e)
        {
            return new TraceProcessControlResult { Success = false, ErrorMessage = e.Message };
        }
    }

    /// <summary>
    /// The reserve role of the master service's TM servers (that of the first one with a reserve).
    /// </summary>
    public Task<ReserveType> GetReserveType() => Task.FromResult(
        (ReserveType)(MS_Root?.Children.Select(c => c.Properties).OfType<ReservedNodeProperties>()
            .Select(p => p.Type).FirstOrDefault(t => t != 0) ?? 0));

    /// <summary>
    /// The reserve servers now working for the local ones (the servers whose reserve link is overridden).
    /// </summary>
    public Task<List<ActiveReserveServerPresentation>> GetActiveReserveServers() => Task.FromResult(
        TmServers.Flatten().Where(s => s.ResState == ReserveState.ConnectedOverride)
            .Select(s => new ActiveReserveServerPresentation(s.Name, new ReserveServerState
            {
                RemotePipeName = s.Name, IsWorking = true,
                Signature = new BroadcastServerSignature { Signature = s.Signature, Unique = s.Unique },
            })).ToList());

    public async Task<IEnumerable<string>> GetOsUsernames() => await CfsApi.GetOsUsernames();

    /// <summary>
    /// Without a reserve the answer is false with the no-reserve text; otherwise it is true only
    /// when a server with this pipe name has a connected reserve, and the not-connected text is
    /// meant to be read only when the flag is false.
    /// </summary>
    public async Task<(bool CanBeSwapped, string ErrorMessage)> ReserveRoleSwapAvailable(string pipeName) =>
        await GetReserveType() == ReserveType.NoReserve
            ? (false, L.MasterServiceTree__Error_NoReserve)
            : (TmServers.Flatten().Any(s => s.Name == pipeName && s.ResState == ReserveState.Connected), L.MasterServiceTree__Error_ReserveNotConnected);

    public async Task<(bool WasSwapped, string ErrorText)> SwapReserveRole(string pipeName)
    {
        var (canSwap, error) = await ReserveRoleSwapAvailable(pipeName);
        if (!canSwap) return (false, error);
        // The check above found a server with this pipe name, so First finds one too.
        var server = TmServers.Flatten().First(s => s.Name == pipeName);
        // The reserve pipe is overridden with the server's own signature.
        await CfsApi.OverrideReservePipe(pipeName, new BroadcastServerSignature { Signature = server.Signature, Unique = server.Unique });
        return (true, string.Empty);
    }

    public AccessMasksDescriptor GetSecurityAccessDescriptors(string progName)
    {
        // Descriptors are fetched once per program name; a failed fetch returns null and is not
        // cached, so the next call tries again.
        if (_accessDescriptors.TryGetValue(progName, out var descriptor)) return descriptor;
        try
        {
            return _accessDescriptors[progName] = CfsApi.GetAccessMasksDescriptor(progName);
        }
        catch (TmNativeException)
        {
            return null;
        }
    }

    /// <summary>
    /// The TM servers' extended user data (its fields and rights), as the server describes it.
    /// </summary>
    public ExtendedRightsDescriptor GetSecurityExtendedRightsDescriptor() => CfsApi.GetExtendedRightsDescriptor();

    /// <summary>
    /// Blocks until logout finishes.
    /// </summary>
    public void Dispose() => DoLogoutAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Same cleanup as Dispose, awaited.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DoLogoutAsync();
        GC.SuppressFinalize(this);
    }
}
