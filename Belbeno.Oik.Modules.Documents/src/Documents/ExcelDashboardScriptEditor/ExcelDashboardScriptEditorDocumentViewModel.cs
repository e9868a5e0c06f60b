/*
 * Edits, stores and toggles the calculation script attached to an Excel dashboard document. The
 * owner set by SetOwner supplies the document id and name, the modal service and toasts, and it
 * receives the modified flag. SetInput holds the CalcScript and pushes its text into the view
 * attached in OnViewLoaded. Edits reported by the view raise IsScriptChanged. Each save, delete,
 * enable or disable writes through DbService and then announces the change through MqService.
 */
#region

using System;
using System.ComponentModel.Composition;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;

#endregion

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

[Export(typeof(IExcelDashboardScriptEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[RegularDocument(DocumentType = typeof(IExcelDashboardScriptEditorDocument), FactoryId = FactoryIds.ExcelDashboardScriptEditor, FactoryName = "Редактор скрипта дорасчета сводной панели Excel")]
public sealed class ExcelDashboardScriptEditorDocumentViewModel : Document, IExcelDashboardScriptEditorDocument
{
    private readonly IInfrastructure _infr;
    /// <summary>
    /// Must be set through SetOwner before SetInput is given null and before any save, delete,
    /// toggle or dialog call, since these read the owner's id or modal service.
    /// </summary>
    private IExcelDashboardDocument _owner;
    private IExcelDashboardScriptEditorView _view;
    private CalcScript _calcScript;

    [ImportingConstructor]
    public ExcelDashboardScriptEditorDocumentViewModel(IInfrastructure infr)
    {
        _infr = infr;
        DisplayName = "Редактор скрипта дорасчета сводной панели Excel";
    }


    public CalcScript CalcScript
    {
        get { return _calcScript; }
        private set
        {
            if (Equals(_calcScript, value)) return;
            _calcScript = value;
            OnPropertyChanged(nameof(CalcScript));
        }
    }

    private bool _isScriptChanged;
    public bool IsScriptChanged
    {
        get { return _isScriptChanged; }
        private set
        {
            // The notification and the owner update run only on an actual flip, so the owner's
            // IsModified follows this flag: true after the first counted edit, false after save,
            // undo or delete.
            if (_isScriptChanged == value) return;
            _isScriptChanged = value;
            OnIsScriptChangedChanged();
            OnPropertyChanged(nameof(IsScriptChanged));
        }
    }


    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        // A view of another type leaves _view null and skips the rest, so later SetInput calls
        // only store the script.
        _view = view as IExcelDashboardScriptEditorView;
        if (_view == null) return;

        _view.OnModelLoaded(this);
        // The editor colors follow the theme in the current user's settings.
        _view.SetTheme(_infr.DataContext.GetUserSettings().ThemeId);

        if (!String.IsNullOrEmpty(CalcScript?.Script))
            _view.SetScript(CalcScript.Script);
        else
            _hasScriptChangedOnce = true; // no text is loaded, so no initial change event arrives
    }

    protected override void OnActivate()
    {
        _owner?.ResetHotKeys();
    }

    protected override void OnDeactivate(bool close)
    {
        _owner?.ResetHotKeys();
    }

    public void SetOwner(IExcelDashboardDocument owner)
    {
        _owner = owner;
    }

    public void SetInput(CalcScript calcScript)
    {
        // A null input, as after deletion, yields a fresh CalcScript tied to the owner's document
        // id.
        CalcScript = calcScript ?? new CalcScript { DocId = _owner.DocumentId };

        _view?.SetScript(CalcScript.Script);
    }

    /// <summary>
    /// Identifies the dashboard in published notifications by the owner's type, id and name.
    /// </summary>
    private DocumentDto PrepareDocumentDto()
    {
        return new DocumentDto
        {
            DocType = DocumentType.ExcelDashboard,
            Id = _owner.DocumentId,
            Name = _owner.DocumentName,
        };
    }

    public void OnIsScriptChangedChanged()
    {
        _owner.IsModified = IsScriptChanged;
    }

    /// <summary>
    /// Starts false so that the change event expected from loading a non-empty script in
    /// OnViewLoaded is swallowed. When there is nothing to load, OnViewLoaded sets it true up front
    /// so the first real edit counts.
    /// </summary>
    private bool _hasScriptChangedOnce = false;
    public void HandleScriptChanged()
    {
        if (!_hasScriptChangedOnce) // Для первой инициализации чтобы не реагировать на настройку полотна
        {
            _hasScriptChangedOnce = true;
            return;
        }

        IsScriptChanged = true;
    }

    public async void SaveChanges()
    {
        bool hasConfirmed = await _owner.PrepareModalService().ConfirmAsync("Подтвердите сохранение сделанных изменений", "Сохранить изменения");
        if (!hasConfirmed) return;

        // The edited text reaches CalcScript only here. Until then CalcScript.Script keeps the
        // last loaded or saved text, which UndoChanges relies on.
        CalcScript.Script = _view.GetScript();

        // The database write is awaited before the notification, so the notification is published
        // only after the write completes.
        await _infr.DbService.SetDocumentCalcScript(CalcScript.MapToDto());
        await _infr.MqService.PublishDocumentCalcScriptUpdated(PrepareDocumentDto());

        _owner.ShowToast("Изменения сохранены");
        IsScriptChanged = false;
    }

    public async void UndoChanges()
    {
        bool hasConfirmed = await _owner.PrepareModalService().ConfirmAsync("Подтвердите отмену сделанных изменений", "Отменить изменения");
        if (!hasConfirmed) return;

        // Reloads CalcScript.Script into the editor; for example, after saving "a" and then typing
        // "ab", undo puts "a" back.
        SetInput(CalcScript);
        IsScriptChanged = false;
    }

    public async void DeleteScript()
    {
        bool hasConfirmed = await _owner.PrepareModalService().ConfirmAsync("Подтвердите удаление скрипта дорасчета. Восстановить его будет невозможно", "Удалить скрипт");
        if (!hasConfirmed) return;

        await _infr.DbService.DeleteDocumentCalcScript(_owner.DocumentId);

        await _infr.MqService.PublishDocumentCalcScriptDeleted(PrepareDocumentDto());

        // Resets to an empty CalcScript for the same document, so the editor continues with a
        // blank script.
        SetInput(null);
        IsScriptChanged = false;
    }

    /// <summary>
    /// Enabling and disabling ask for no confirmation and leave IsScriptChanged untouched. The
    /// in-memory flag changes before the database call and the notification.
    /// </summary>
    public async void EnableScript()
    {
        CalcScript.IsEnabled = true;

        await _infr.DbService.EnableDocumentCalcScript(_owner.DocumentId);

        await _infr.MqService.PublishDocumentCalcScriptEnabled(PrepareDocumentDto());
    }

    public async void DisableScript()
    {
        CalcScript.IsEnabled = false;

        await _infr.DbService.DisableDocumentCalcScript(_owner.DocumentId);

        await _infr.MqService.PublishDocumentCalcScriptDisabled(PrepareDocumentDto());
    }

    /// <summary>
    /// Each reference dialog is a new instance taken from the container and shown modally through
    /// the owner's modal service.
    /// </summary>
    public async void OpenKnownFunctions()
    {
        await _owner.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<IExcelDashboardScriptEditorKnownFunctions>());
    }

    public async void OpenKnownProperties()
    {
        await _owner.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<IExcelDashboardScriptEditorKnownProperties>());
    }

    public async void OpenKnownTmFlags()
    {
        await _owner.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<IExcelDashboardScriptEditorKnownTmFlags>());
    }
}
