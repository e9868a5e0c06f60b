using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// Delta connection for one pipe, tracing one component at a time.
/// </summary>
public interface IDeltaConnection : ITmConnection
{
    IDeltaApi DeltaApi { get; }
    string PipeName { get; }
    Task StartTraceComponent(DeltaComponent component, DeltaTraceTypes type);
    Task StopTrace();
    Task RestartTraceComponent(DeltaComponent component, DeltaTraceTypes type);
}
