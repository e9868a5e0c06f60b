/*
 * Holds per-user view state as one context object per screen, plus dictionaries keyed by string
 * for screens kept as several instances: TMS configuration and monitors, Delta monitors and
 * security logs. Initialize takes a login and a target. SaveContext and SetNamedContext are the
 * writing calls, the latter storing a NamedContext under a name.
 */
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Interfaces
{
    public interface IUserContext
    {
        InfoContext InfoContext { get; }
        MasterServiceTreeContext MasterServiceTreeContext { get; }
        Dictionary<string, TmsConfigContext> TmsConfigContexts { get; }
        CalcConfigContext CalcConfigContext { get; }
        UserListContext UserListContext { get; }
        BackupRestoreContext BackupRestoreContext { get; }
        Dictionary<string, TmsMonitorContext> TmsMonitorContexts { get; }
        Dictionary<string, DeltaMonitorContext> DeltaMonitorContexts { get; }
        ThreadsListContext ThreadsListContext { get; }
        Dictionary<string, SecurityLogContext> SecurityLogsContext { get; }
        MasterServiceLogContext MasterServiceLogContext { get; }
        ServerTreeContext ServerTreeContext { get; }

        Task Initialize(string login, string target);
        Task SaveContext();
        Task SetNamedContext(string name, NamedContext context);
    }
}
