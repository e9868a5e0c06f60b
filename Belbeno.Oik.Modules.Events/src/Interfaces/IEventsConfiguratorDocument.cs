using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// Настройка мониторинга событий (303).
    /// </summary>
    public interface IEventsConfiguratorDocument : IDocument
    {
    }
}
