using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// Widget contract.
    /// </summary>
    public interface IAlertsLatest8X2Widget : IWidget
    {
    }
}
