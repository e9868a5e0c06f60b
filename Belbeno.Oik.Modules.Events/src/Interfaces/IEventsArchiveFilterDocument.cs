using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <inheritdoc cref="IDocument" />
    /// <summary>
    /// Фильтр для отображения архива событий
    /// </summary>
    public interface IEventsArchiveFilterDocument : IDocument
    {
        /// <summary>
        /// Установка владельца
        /// </summary>
        /// <param name="document"></param>
        void SetOwner(IEventsArchiveDocument document);

        /// <summary>
        /// Применение шаблона
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="applyAddr">Применить адреса</param>
        void ApplyTemplate(DbNamedItemDto dto, bool applyAddr);
    }
}
