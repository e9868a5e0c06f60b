using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// Монитор событий (304); 018 registers one factory per event monitor of the broker.
    /// </summary>
    public interface IEventsMonitorDocument : IDocument
    {
    }
}
