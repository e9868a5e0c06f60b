/*
 * Holds login settings for a main and an optional backup server and derives the TMS and RBS
 * connection strings from them. Callers set the input strings, then call BuildTmConnectionString,
 * which parses each input with ParseServerInputString and fills the privately set machine,
 * instance and connection-string properties. Coerce separately normalizes the SQL settings.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs;

public class LoginInfo : ILoginInfo
{
    public bool IsLoginDone { get; set; }

    public bool IsSmartCardMode { get; set; }

    public string? MainServerInput { get; set; }
    public string? BackupServerInput { get; set; }
    public string? User { get; set; }
    
    public string? MainMachineTms { get; private set; }
    public string? MainMachineRbs { get; private set; }
    public string? MainTms { get; private set; }
    public string? MainRbs { get; private set; }

    public string? BackupMachineTms { get; private set; }
    public string? BackupMachineRbs { get; private set; }
    public string? BackupTms { get; private set; }
    public string? BackupRbs { get; private set; }

    public string? TmsConnectionString { get; private set; }
    public string? RbsConnectionString { get; private set; }
    
    public int    SqlRedirectorPort     { get; set; }
    public string? SqlUser              { get; set; }   // например "postgres"
    public string? SqlDbname            { get; set; }   // например "oikdb"
    public int    SqlConnectTimeoutInSec { get; set; }  // например 5

    /// <summary>
    /// Shallow copy; since every property is a bool, int or string, later assignments on the copy
    /// leave the original untouched.
    /// </summary>
    public LoginInfo Clone()
    {
        return(LoginInfo)MemberwiseClone();
    }

    /// <summary>
    /// Fills empty SQL names with defaults and keeps the timeout in 0..60 seconds: -3 becomes 5 and
    /// 90 becomes 60, while 0 stays because only negatives are replaced.
    /// </summary>
    public void Coerce()
    {
        if (string.IsNullOrEmpty(SqlDbname))
        {
            SqlDbname = "oikdb";
        }

        if (string.IsNullOrEmpty(SqlUser))
        {
            SqlUser = "postgres";
        }

        if (SqlConnectTimeoutInSec < 0)
        {
            SqlConnectTimeoutInSec = 5;
        }

        if (SqlConnectTimeoutInSec > 60)
        {
            SqlConnectTimeoutInSec = 60;
        }
    }
    
    // Пример тестового адреса: “\\server1\instance_a,\\server2\instance_b”
    public bool BuildTmConnectionString()
    {
        // With no main input nothing is parsed and the derived properties keep their previous
        // values.
        if (string.IsNullOrWhiteSpace(MainServerInput))
        {
            return false;
        }

        (var mainMachineTms, var mainTms,      var mainMachineRbs, var mainRbs) = ParseServerInputString(MainServerInput);
        
        MainMachineTms = mainMachineTms;
        MainTms = mainTms;
        MainMachineRbs = mainMachineRbs;
        MainRbs = mainRbs;
        
        // Without a backup, backup parts left by an earlier call are cleared and each string is
        // just machine\instance.
        if (string.IsNullOrWhiteSpace(BackupServerInput))
        {
            BackupMachineRbs = null;
            BackupMachineTms = null;
            BackupRbs = null;
            BackupTms = null;
            TmsConnectionString = MainMachineTms + "\\" + MainTms;
            RbsConnectionString = MainMachineRbs + "\\" + MainRbs;
        }
        else
        {
            (var backupMachineTms, var backupTms, var backupMachineRbs, var backupRbs) = ParseServerInputString(BackupServerInput);

            BackupMachineTms = backupMachineTms;
            BackupTms = backupTms;
            BackupMachineRbs = backupMachineRbs;
            BackupRbs = backupRbs;
            
            // The doubled braces emit literal braces, giving the form
            // main\instance{backup\instance}.
            TmsConnectionString = $"{MainMachineTms}\\{MainTms}{{{BackupMachineTms}\\{BackupTms}}}"; 
            RbsConnectionString = $"{MainMachineRbs}\\{MainRbs}{{{BackupMachineRbs}\\{BackupRbs}}}";
        }

        return true;
    }

    /// <summary>
    /// For the sample above, the part before the comma gives server1 and instance_a for TMS, and
    /// the part after it gives server2 and instance_b for RBS.
    /// </summary>
    private static (string? MachineTms, string? Tms, string? MachineRbs, string? Rbs) ParseServerInputString(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return (".", "TMS", ".", "RBS");
        }
        
        var atoms = input.Split(',');
        if (atoms.Length > 1)
        {
            // Only the first two comma parts are read; a missing segment falls back to ".", TMS or
            // RBS, but an empty one, as after a trailing backslash, stays empty.
            var atomTms = atoms[0].TrimStart('\\').Split('\\');
            var atomRbs = atoms[1].TrimStart('\\').Split('\\');
            return (atomTms.ElementAtOrDefault(0)?.Trim() ?? ".",
                atomTms.ElementAtOrDefault(1)?.Trim() ?? "TMS",
                atomRbs.ElementAtOrDefault(0)?.Trim() ?? ".",
                atomRbs.ElementAtOrDefault(1)?.Trim() ?? "RBS");
        }
        else
        {
            // Without a comma both pairs share the machine: host\inst yields host, inst, host,
            // RBS.
            var atom = input.TrimStart('\\').Split('\\');
            var machine = atom.ElementAtOrDefault(0)?.Trim() ?? ".";
            var server = atom.ElementAtOrDefault(1)?.Trim() ?? "TMS";
            return (machine, server, machine, "RBS");
        }
    }
    

    /// <summary>
    /// An explicit User gives CLIENT:U:user; otherwise the Windows account is used as domain\name,
    /// or the bare name when the domain is empty.
    /// </summary>
    public string GetTmConnectionPresentation()
    {
        if (!string.IsNullOrEmpty(User))
        {
            return"CLIENT:U:" + User;
        }
        
        var user = Environment.UserDomainName;
        if (!string.IsNullOrEmpty(user))
        {
            return "CLIENT:W:" + user + "\\" + Environment.UserName;
        }

        return "CLIENT:W:" + Environment.UserName;
    }
}
