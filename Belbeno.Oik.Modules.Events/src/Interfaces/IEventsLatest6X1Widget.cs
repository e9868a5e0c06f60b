using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// Widget contract.
    /// </summary>
    public interface IEventsLatest6X1Widget : IWidget
    {
    }
}
