using System;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;

// ReSharper disable ArrangeTypeModifiers
namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <inheritdoc cref="IDocument" />
    /// <summary>
    /// Редактор примечаний события
    /// </summary>
    public interface IEventNotesEditor : IDocument
    {
        /// <summary>
        /// Примечание
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Время примечания
        /// </summary>
        DateTime? Time { get; set; }

        /// <summary>
        /// Абонент
        /// </summary>
        Guid? TagId { get; set; }

        /// <summary>
        /// Установка владельца
        /// </summary>
        /// <param name="owner"></param>
        IEventNotesEditor SetOwner(IEventsArchiveDocument owner);

        /// <summary>
        /// Установка входных данных
        /// </summary>
        /// <param name="unionEvent"></param>
        IEventNotesEditor SetInput(TmUnionEventProxy unionEvent);
    }
}
