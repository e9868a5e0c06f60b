using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// Widget contract.
    /// </summary>
    public interface IEventsLatest8X2Widget : IWidget
    {
    }
}
