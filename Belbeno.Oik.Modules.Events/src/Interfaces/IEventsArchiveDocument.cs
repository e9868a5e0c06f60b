using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <inheritdoc cref="IDocument" />
    /// <summary>
    /// Основной архивный документ событий
    /// </summary>
    public interface IEventsArchiveDocument : IDocument
    {
        /// <summary>
        /// Используемый фильтр
        /// </summary>
        TmEventFilter Filter { get; }

        /// <summary>
        /// Updates the document with the given filter; returns a task so callers can await it
        /// rather than firing the update and moving on.
        /// </summary>
        Task UpdateAsync(TmEventFilter filter);
    }
}
