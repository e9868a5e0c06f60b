namespace Belbeno.Oik.Tm.Helpers;

/// <summary>
/// The TM arguments of a task's command line (Tms.ParseTmCommandLineArguments).
/// </summary>
public class TmCommandLineConfiguration
{
    /// <summary>Host of the TM server; "." is this machine.</summary>
    public string Host { get; set; } = ".";
    /// <summary>Name of the TM server on the host.</summary>
    public string TmServer { get; set; } = "TMS";
    public string User { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    /// <summary>Path of the task's configuration file, if given.</summary>
    public string ConfigPath { get; set; } = string.Empty;
    /// <summary>Number of the task's configuration on the server; 0 when none.</summary>
    public int ConfigIndex { get; set; }
}
