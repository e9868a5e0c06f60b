/*
 * Holds login settings: the main and backup server strings as the user typed them, the user name,
 * and SQL options. BuildTmConnectionString splits each server string into machine and instance
 * pairs for TMS and RBS and composes the two connection strings. Coerce fills in SQL defaults and
 * clamps the timeout. GetTmConnectionPresentation builds a short label naming the account in use.
 * The computed properties are only as current as the last successful BuildTmConnectionString call,
 * so it must run after the inputs change.
 */
using System;
using System.Linq;
using System.Text;

namespace Belbeno.Oik.Utils;

public interface ILoginInfo
{
    string MainServerInput { get; }
    string BackupServerInput { get; }

    string TmsConnectionString { get; }
    string RbsConnectionString { get; }

    string User { get; }
}

public class LoginInfo : ILoginInfo
{
    /// <summary>
    /// The default label "CLIENT" becomes the prefix of GetTmConnectionPresentation's output.
    /// </summary>
    public LoginInfo() : this("CLIENT")
    {
    }

    public LoginInfo(string connectionLabel)
    {
        ConnectionLabel = connectionLabel;
    }

    public bool IsLoginDone { get; set; } // done = clicked OK

    public string ConnectionLabel { get; }

    public string MainServerInput { get; set; } //сохраняемые
    public string BackupServerInput { get; set; }

    public string User { get; set; }


    /// <summary>
    /// Only BuildTmConnectionString assigns these, so they stay null until it first returns true.
    /// </summary>
    public string MainMachineTms { get; private set; } //вычисляемые
    public string MainMachineRbs { get; private set; }

    public string MainTms { get; private set; }
    public string MainRbs { get; private set; }

    public string BackupMachineTms { get; private set; }
    public string BackupMachineRbs { get; private set; }

    public string BackupTms { get; private set; }
    public string BackupRbs { get; private set; }

    public string TmsConnectionString { get; private set; }
    public string RbsConnectionString { get; private set; }


    public int SqlRedirectorPort { get; set; }
    public string SqlUser { get; set; }
    public string SqlDbname { get; set; }
    public int SqlConnectTimeoutInSec { get; set; }

    /// <summary>
    /// MemberwiseClone copies every property. Since all members are strings, ints or bools, later
    /// changes to the copy do not reach the original.
    /// </summary>
    public LoginInfo Clone()
    {
        return (LoginInfo)MemberwiseClone();
    }

    /// <summary>
    /// Empty names get defaults. The timeout keeps 0 and 1..60 as they are, turns a negative value
    /// into 5 and caps anything larger at 60; for example -1 becomes 5 and 90 becomes 60.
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

        // 0 : disabled
        // 1..60 : 1..60 sec
        if (SqlConnectTimeoutInSec < 0)
        {
            SqlConnectTimeoutInSec = 5;
        }

        if (SqlConnectTimeoutInSec > 60)
        {
            SqlConnectTimeoutInSec = 60;
        }
    }

    /// main - backup
    /// or main_tms - main_rbs - backup_tms - backup_rbs
    public bool BuildTmConnectionString()
    {
        // Returns false without touching any computed property, so values from an earlier call
        // survive.
        if (string.IsNullOrWhiteSpace(MainServerInput))
        {
            return false;
        }

        (MainMachineTms, MainTms, MainMachineRbs, MainRbs) = ParseServerInputString(MainServerInput);

        // Backup parts are reset here so that stale values from an earlier call with a backup do
        // not linger.
        if (string.IsNullOrWhiteSpace(BackupServerInput))
        {
            BackupMachineRbs = null;
            BackupMachineTms = null;
            BackupRbs = null;
            BackupTms = null;

            TmsConnectionString = $@"{MainMachineTms}\{MainTms}";
            RbsConnectionString = $@"{MainMachineRbs}\{MainRbs}";
        }
        else
        {
            (BackupMachineTms, BackupTms, BackupMachineRbs, BackupRbs) = ParseServerInputString(BackupServerInput);

            // The backup pair goes in braces after the main pair. For example, main "srvA\T1" and
            // backup "srvB" give "srvA\T1{srvB\TMS}" and "srvA\RBS{srvB\RBS}".
            TmsConnectionString = $@"{MainMachineTms}\{MainTms}{{{BackupMachineTms}\{BackupTms}}}";
            RbsConnectionString = $@"{MainMachineRbs}\{MainRbs}{{{BackupMachineRbs}\{BackupRbs}}}";
        }

        return true;
    }


    /// machine_tms_rbs,tms_rbs!
    /// if "," is not found, one machine serves both tms and rbs
    private static (string machineTms, string tms, string machineRbs, string rbs) ParseServerInputString(string input)
    {
        // Empty input stands for the local machine "." with default instances TMS and RBS.
        if (string.IsNullOrEmpty(input))
        {
            return (".", "TMS", ".", "RBS");
        }

        var tmsRbs = input.Split(',');
        string machineTms, tms;
        // Text before the first comma describes TMS and text after it describes RBS, each as
        // machine\instance; any further commas or backslash segments are ignored. For example,
        // "hostA\T1, hostB" gives ("hostA", "T1", "hostB", "RBS").
        if (tmsRbs.Length > 1)
        {
            var tmsSplit = tmsRbs[0].TrimStart('\\').Split('\\');
            var rbsSplit = tmsRbs[1].TrimStart('\\').Split('\\');

            // Defaults apply only to a missing segment; an empty one, as in "host\", stays an
            // empty string.
            machineTms = tmsSplit.ElementAtOrDefault(0)?.Trim() ?? ".";
            tms = tmsSplit.ElementAtOrDefault(1)?.Trim() ?? "TMS";
            var machineRbs = rbsSplit.ElementAtOrDefault(0)?.Trim() ?? ".";
            var rbs = rbsSplit.ElementAtOrDefault(1)?.Trim() ?? "RBS";

            return (machineTms, tms, machineRbs, rbs);
        }

        // With no comma, RBS uses the same machine with the instance fixed at "RBS", whatever the
        // TMS instance is.
        var split = input.TrimStart('\\').Split('\\');
        machineTms = split.ElementAtOrDefault(0)?.Trim() ?? ".";
        tms = split.ElementAtOrDefault(1)?.Trim() ?? "TMS";
        return (machineTms, tms, machineTms, "RBS");
    }


    /// <summary>
    /// Yields "CLIENT:U:admin" for an explicit user. Otherwise it yields "CLIENT:W:" followed by
    /// the Windows domain, a backslash and the account name.
    /// </summary>
    public string GetTmConnectionPresentation()
    {
        var sb = new StringBuilder();
        sb.Append($@"{ConnectionLabel}:");
        if (!string.IsNullOrEmpty(User))
        {
            sb.Append(@"U:");
            sb.Append(User);
        }
        else
        {
            sb.Append(@"W:");
            if (!string.IsNullOrEmpty(Environment.UserDomainName))
            {
                sb.Append(Environment.UserDomainName);
                sb.Append(@"\");
            }

            sb.Append(Environment.UserName);
        }

        return sb.ToString();
    }
}
