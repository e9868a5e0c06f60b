/*
 * Declares the contract for one session with an OIK server. It covers logging in and out, holding
 * the host, login and encoded credentials, and holding the loaded computer, license and
 * master-service data. It also runs backup and restore jobs, whose task list, log and progress sit
 * in shared mutable properties. Per-pipe TMS and Delta connections are added, fetched and removed
 * by pipe name. The master service, traced processes and reserve roles are controlled through it,
 * and it can be disposed synchronously or asynchronously.
 */
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Interfaces.CfsDefs;
using Belbeno.Oik.Webadmin.Models;
using static Belbeno.Oik.Tm.Interfaces.CfsDefs.CFS_Native_Defs;

namespace Belbeno.Oik.Webadmin.Interfaces
{
    public interface IOikConnection : IDisposable, IAsyncDisposable
    {
        ComputerInfo ComputerInfo { get; }
        TmLicenseInfo LicenseInfo { get; }
        string EncodedCredentials { get; }
        bool IsConnected { get; }
        bool IsLoggedIn { get; }
        string Host { get; }
        string Login { get; }
        CfsApi CfsApi { get; }
        TmPasswordNeedsChangeResult PasswordNeedsChangeResult { get; }
        MSTreeNode MS_Root { get; }
        bool MasterServiceIsRunning { get; }
        MasterServiceStatus MasterServiceStatus { get; }
        /// <summary>
        /// Both lists are init-only references to mutable lists: their contents can change after
        /// construction, but the list instances cannot be replaced.
        /// </summary>
        List<Task> BackupRestoreJobs { get; init; }
        List<string> ExecutionLog { get; init; }
        int BackupRestoreProgress { get; set; }
        IEnumerable<TmServer> TmServers { get; }
        /// <summary>
        /// Reports failure as a result code plus message rather than through the return type. Login
        /// and password default to empty strings, so a caller may pass only the host.
        /// </summary>
        Task<(int ResultCode, string ErrorMessage)> DoLoginAsync(string host, string login = "", string password = "");
        Task DoLogoutAsync();        
        Task ReLoginAsync();
        /// <summary>
        /// Each flag selects one part to reload, and all three default to true, so a bare call
        /// reloads everything.
        /// </summary>
        Task ReloadInfo(bool computer = true, bool reloadConfigMonitors = true, bool license = true);
        /// <summary>
        /// The server's clock minus this machine's, as of the last computer info.
        /// </summary>
        TimeSpan ClockDiff { get; }
        void InitiateBackup(string progName, string pipeName, bool withRetro);
        void InitiateBackupRestoration(string progName, string pipeName, string filePath);
        Task<bool> BackupSecurity(string password);
        /// <summary>
        /// Has the shape of a native callback, taking a buffer size, a buffer pointer and a
        /// parameter pointer.
        /// </summary>
        void OnBackupRestoreCallback(int callbackSize, IntPtr callbackBuf, IntPtr callbackParam);
        Task AddTmsConnection(string pipeName);
        Task AddDeltaConnection(string pipeName);
        ITmsConnection GetTmsConnection(string pipeName);
        IDeltaConnection GetDeltaConnection(string pipeName);
        void RemoveTmsConnection(string pipeName);
        void RemoveDeltaConnection(string pipeName);
        Task StartMasterService();
        Task StopMasterService();
        TraceProcessControlResult RestartProcess(ITmServerTraceable process);
        TraceProcessControlResult StopProcess(ITmServerTraceable process);
        Task<ReserveType> GetReserveType();
        Task<List<ActiveReserveServerPresentation>> GetActiveReserveServers();
        Task<IEnumerable<string>> GetOsUsernames();
        /// <summary>
        /// Pairs with SwapReserveRole, and both take a pipe name. Each reports its outcome as a
        /// flag plus a message rather than by throwing.
        /// </summary>
        Task<(bool CanBeSwapped, string ErrorMessage)> ReserveRoleSwapAvailable(string pipeName);
        Task<(bool WasSwapped, string ErrorText)> SwapReserveRole(string pipeName);
        AccessMasksDescriptor GetSecurityAccessDescriptors(string progName);
        ExtendedRightsDescriptor GetSecurityExtendedRightsDescriptor();
    }
}
