namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// The TM arguments of a task's command line: --host, --server, --user, --password, --config, --config-index.
/// </summary>
public class TmCommandLineConfiguration
{
    public string Host { get; set; } = ".";
    public string TmServer { get; set; } = "TMS";
    public string User { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string ConfigPath { get; set; } = string.Empty;
    public int ConfigIndex { get; set; }
}

/// <summary>
/// How a task shows itself on the server (trace name and comment).
/// </summary>
public class TmOikTaskOptions
{
    public string TraceName { get; set; } = string.Empty;
    public string TraceComment { get; set; } = string.Empty;
}

/// <summary>
/// The connection a task opens when it starts.
/// </summary>
public class TmInitializeOptions
{
    public string ApplicationName { get; set; } = string.Empty;
    public string Host { get; set; } = ".";
    public string TmServer { get; set; } = "TMS";
    public string User { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public TmNativeCallback TmCallback { get; set; }
    public IntPtr TmCallbackParameters { get; set; }
}
