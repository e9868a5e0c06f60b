/*
 * Read-only login data: server inputs as typed, two connection strings, the user name and a
 * login-done flag.
 */
namespace AppBaseNs.Interfaces;

public interface ILoginInfo
{
    string MainServerInput       { get; } // для текстбокса
    string BackupServerInput     { get; }

    //----
    string TmsConnectionString   { get; } // mb parsed MainServerInput + flags
    string RbsConnectionString   { get; }
    string User                  { get; }
    bool   IsLoginDone           { get; }
}
