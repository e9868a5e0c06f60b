using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using System;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Documents.Interfaces;

/// <summary>
/// Модуль обработки табличных документов
/// </summary>
public interface IExcelDashboard : IDocument
{
    /// <summary>
    /// Идентификатор документа
    /// </summary>
    Guid DocumentId { get; }

    /// <summary>
    /// Наименование документа
    /// </summary>
    string DocumentName { get; }

    /// <summary>
    /// Журнал выполнения сценариев
    /// </summary>
    IObservableCollection<CalcScriptLogItem> ScriptLog { get; }

    /// <summary>
    /// Признак активности окна журнала
    /// </summary>
    bool IsScriptLogActive { get; set; }

    /// <summary>
    /// Clears the script log; callers see the result through the ScriptLog collection.
    /// </summary>
    void ClearScriptLog();

    /// <summary>
    /// Попытка открыть контекстное меню
    /// </summary>
    /// <returns>
    /// Истина, если удалось определить данные сущности и открыть контекстное меню, иначе - лож.
    /// </returns>
    bool TryOpenContextMenu();

    /// <summary>
    /// Обработка события нажатия на ячейки
    /// </summary>
    Task HandleCellClick();

    /// <summary>
    /// Обработка события изменения содержимого на листе
    /// </summary>
    void HandleContentChanged();

    /// <summary>
    /// Создание сервиса окон на неактивной вкладке
    /// </summary>
    IModalService? PrepareModalService();

    /// <summary>
    /// Произошли ли изменения
    /// </summary>
    bool IsModified { get; set; }
}
