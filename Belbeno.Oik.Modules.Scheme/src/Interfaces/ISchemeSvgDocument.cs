using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// SVG scheme document that hosts the side panels and modal windows declared in this module.
    /// </summary>
    public interface ISchemeSvgDocument : IDocument
    {
        Guid DocumentId { get; }

        string DocumentName { get; }

        /// <summary>
        /// Null when the document belongs to no group.
        /// </summary>
        int? DocGroupId { get; }

        /// <summary>
        /// Обновить телеинформацию
        /// </summary>
        Task UpdateTelemetryInfo();

        /// <summary>
        /// Скрыть боковое окно
        /// </summary>
        void HideSideScreen();

        /// <summary>
        /// Попытаться выявить в дереве модели документа Tm-элемент по адресу
        /// </summary>
        /// <param name="addr"> Адрес </param>
        /// <returns> Искомый элемент найден в документе, приведён в активное состояние и выделен </returns>
        bool TryFocusOnTmAddr(Tm.Interfaces.TmAddr addr);

        /// <summary>
        /// Есть ли несохранённые изменения в документе
        /// </summary>
        bool IsModified { get; set; }

        /// <summary>
        /// Лог выполнения функций из скриптов
        /// </summary>
        IObservableCollection<CalcScriptLogItem> ScriptLog { get; }

        /// <summary>
        /// Лог активен
        /// </summary>
        bool IsScriptLogActive { get; set; }

        /// <summary>
        /// Очистить лог
        /// </summary>
        void ClearScriptLog();

        /// <summary>
        /// <para> Выполнить функцию из скрипта </para>
        /// </summary>
        /// <param name="functionInfo"> Вызов функции и её аргументы </param>
        void InvokeScriptFunction(string functionInfo);

        /// <summary>
        /// <para> Запустить процесс </para>
        /// </summary>
        /// <param name="processInfo"> Команда для процесса и её аргументы </param>
        void StartProcess(string processInfo);

        /// <summary>
        /// <para> Открыть карту </para>
        /// </summary>
        /// <param name="mapPlacemarkId"> Идентификатор метки на карте, к которой следует перейти </param>
        void OpenMapPlacemark(string mapPlacemarkId);

        /// <summary>
        /// <para> Открыть или закрыть боковое окно телеизмерения </para>
        /// </summary>
        /// <param name="statuses"> Показываемое телесигнализация </param>
        /// <param name="analogs"> Показываемые телеизмерения </param>
        /// <param name="accums"> Показываемые телесчётчики </param>
        /// <param name="name"> Имя переменной для отображения </param>
        void ToggleSideScreenTm(List<Tm.Interfaces.TmStatus> statuses, List<Tm.Interfaces.TmAnalog> analogs, List<Tm.Interfaces.TmAccum> accums, string name);

        /// <summary>
        /// Переоткрыть модальное окно документа после добавления в него других документов
        /// </summary>
        /// <param name="document"> Активный сейчас документ </param>
        Task ReOpenModalWindow(IDocument document);

        /// <summary>
        /// Создать модельный сервис и задать ему документ
        /// </summary>
        IModalService PrepareModalService();
    }
}
