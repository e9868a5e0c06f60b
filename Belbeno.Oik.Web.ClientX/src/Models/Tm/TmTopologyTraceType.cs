namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// Trace kinds with explicit values 0 to 3, None being the default.
/// </summary>
public enum TmTopologyTraceType
{
    None = 0,
    VoltageSource = 1,
    GroundSource = 2,
    AdjacentSection = 3
}
