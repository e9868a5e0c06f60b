namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// Topology states valued 0, 1, 2 and 4; no member takes 3.
/// </summary>
public enum TmTopologyState
{
    Unknown,
    IsNotVoltaged,
    IsVoltaged,
    IsGrounded = 4
}
