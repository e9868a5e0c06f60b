using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Utils.Services;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Dialogs.Overview;

/// <summary>
/// Документ с фабриками формирования документов списка и карточек
/// Не следует путать с обзорным документом (файл со связями между сущностями)
/// </summary>
[ViewType(typeof(DocumentOverviewView))]
[Export(typeof(IDocumentOverview)), PartCreationPolicy(CreationPolicy.NonShared)]
// ReSharper disable once ClassNeverInstantiated.Global
public class DocumentOverview : Document, IDocumentOverview
{
    /// <summary>
    /// Stays null until set by SetDialogOptions or first built by GetDialogOptions, after which the
    /// built options are reused.
    /// </summary>
    private DialogOptions? _dialogOptions;

    #region Импорт документов

    /// <summary>
    /// Код фабрики документа-цели
    /// Для обзорных документов может быть null, тогда будет предпринята попытка определить его по-умолчанию, по имеющимся или запрошенным данным
    /// </summary>
    public VarKey TargetDocFactoryId { get; set; }

    /// <summary>
    /// Код документа цели
    /// </summary>
    public VarKey TargetDocId { get; set; }

    /// <summary>
    /// Глобальный код документа цели
    /// </summary>
    public Guid TargetGlobalDocId { get; set; }

    /// <summary>
    /// Тип документа цели
    /// </summary>
    public DocumentType TargetDocType { get; set; }

    /// <summary>
    /// Контекст документа-цели
    /// </summary>
    public object TargetDocumentContext { get; set; }

    #endregion

    #region Документ для вывода в обзорном документе

    /// <summary>
    /// Документ-цель
    /// </summary>
    public IDocument TargetDocument { get; private set; }

    private bool _isHitTestVisible;
    public bool IsHitTestVisible
    {
        get => _isHitTestVisible;
        set => this.SetPropertyValue(ref _isHitTestVisible, value);
    }
    #endregion

    #region Переопределения диалогов

    /// <summary>
    /// With no target document the header name is null.
    /// </summary>
    public override string GetFullDisplayName() => TargetDocument?.GetFullDisplayName();

    /// <summary>
    /// Falls back to a resizable dialog when no target document was created.
    /// </summary>
    public override System.Windows.ResizeMode ResizeMode => TargetDocument?.ResizeMode ?? System.Windows.ResizeMode.CanResize;
    
    /// <summary>
    /// The target computes its own normal size first, and the container then copies it so the
    /// overlay matches the target exactly.
    /// </summary>
    public override void ApplyNormalDialogSize()
    {
        if (TargetDocument == null) return;

        TargetDocument.ApplyNormalDialogSize();
        Height = TargetDocument.Height;
        Width = TargetDocument.Width;
    }

    public override void AfterApplyNormalDialogSize() => TargetDocument?.AfterApplyNormalDialogSize();

    /// <summary>
    /// Null when there is no target, so subscribers must check for null.
    /// </summary>
    public EventHandlerCollection ContentLoadedEvent => TargetDocument?.ContentLoadedEvent;

    /// <summary>
    /// Команда на открытие в новом вкладке
    /// </summary>
    public System.Windows.Input.ICommand OpenInNewTabCommand { get; }

    /// <summary>
    /// Tools reads TargetDocument in its constructor, so this should only be called after Complete
    /// has created the target.
    /// </summary>
    public override ICustomTools TryGetToolsForModalDialog() => TargetDocument == null ? null : new Tools(this);

    #endregion

    /// <summary>
    /// Открытие целевого документа на новой вкладке
    /// </summary>
    public DocumentOverview() => OpenInNewTabCommand = new RelayCommand(p =>
    {
        // false means the new document is not marked as owned by an overview container, since it
        // will live in its own tab.
        var doc = CreateTargetDocument(false);
        if (doc == null) return;

        Infrastructure.Shell.ShowDocumentH(null, doc);
        // The overlay closes only after the tab was opened, and stays open when no document could
        // be created.
        DoClose();
    });

    /// <summary>
    /// Установка параметров диалога
    /// </summary>
    public IDocumentOverview SetDialogOptions(DialogOptions? dialogOptions)
    {
        // Coerced once here so GetDialogOptions can return the stored value unchanged.
        if (dialogOptions != null)
            dialogOptions = CoerceDialogOptions(dialogOptions.Value);

        _dialogOptions = dialogOptions;

        return this;
    }

    public IDocumentOverview SetOptions(DocumentOverviewOptions options)
    {
        TargetGlobalDocId = options.TargetGlobalDocId;
        TargetDocType = options.TargetDocType;
        TargetDocFactoryId = options.TargetDocFactoryId;
        TargetDocId = options.TargetDocId;

        TargetDocumentContext = options.TargetDocumentContext;

        return this;
    }

    /// <summary>
    /// Вызвать когда все необходимые установки выполнены
    /// </summary>
    public void Complete()
    {
        // On failure TargetDocument stays null, and every override falls back to its default.
        var doc = CreateTargetDocument(true);
        if (doc == null) return;
        TargetDocument = doc;

        // Written to the field directly, so no change notification is raised before the view is
        // bound.
        _isHitTestVisible = doc.OverviewIsHitTestVisible;
    }

    public override DialogOptions GetDialogOptions()
    {
        // Built lazily so the target's close button and right margin settings are picked up,
        // provided Complete ran first.
        if (_dialogOptions == null)
        {
            var options = CreateDialogOptions();
            options = CoerceDialogOptions(options);

            _dialogOptions = options;
        }
 
        return _dialogOptions.Value;
    }

    /// <summary>
    /// Создать параметры диалога
    /// </summary>
    private DialogOptions CreateDialogOptions()
    {
        // Parameters
        var options = new DialogOptions(DialogHeaderType.NoHeaderAndOverlay)
        {
            UsesCloseButton = true,
            CloseWhenEnter = false,
            CloseWhenEscape = true,
            CloseWhenClickOutside = true,
            CanFullSize = false,
        };
        // Only these two settings come from the target; header type and closing behaviour always
        // stay overlay-specific.
        if (TargetDocument != null)
        {
            var targetParams = TargetDocument.GetDialogOptions();

            options.UsesCloseButton = targetParams.UsesCloseButton;
            options.IsOverlayRightMargin = targetParams.IsOverlayRightMargin;
        }
        return options;
    }

    /// <summary>
    /// Подогнать параметры диалога под возможные
    /// </summary>
    private DialogOptions CoerceDialogOptions(DialogOptions dialogOptions)
    {
        // DialogOptions is a struct, so the coerced copy must be returned.
        dialogOptions.Coerce();
        return dialogOptions;
    }

    #region Переопределения работы с представлениями

    /// <summary>
    /// Представление
    /// </summary>
    protected object View { get; private set; }

    protected override void OnViewAttached(object view, object context)
    {
        // Exactly one view is allowed; attaching a different view a second time throws.
        if (View != null && view != View) throw new SystemException("ERROR");
        View = view;

        ArgumentNullException.ThrowIfNull(View);
    }

    public override object GetView(object context = null) => View;

    #endregion
    /// <summary>
    /// Создать целевой документ
    /// В случае неуказанной фабрики документа будет предпринята попытка его определить
    /// </summary>
    private IDocumentInternal CreateTargetDocument(bool isOverview)
    {
        // По-умолчанию
        if (VarKey.IsNull(TargetDocFactoryId)
            && TargetGlobalDocId != Guid.Empty)
        {
            // When no factory is given but a global id is, the factory is looked up by global id
            // and type, and the global id also becomes the document id.
            var docTypeInfo = Infrastructure.Shell.EnsureDocTypeInfo(TargetGlobalDocId, TargetDocType);
            if (docTypeInfo == null) return null;

            TargetDocFactoryId = docTypeInfo.DocFactoryId;
            TargetDocId = new VarKey(TargetGlobalDocId);
        }

        // Without a factory there is nothing to create, so callers get null.
        if (VarKey.IsNull(TargetDocFactoryId)) return null;

        // Создать
        Action<IDocumentInternal> documentConstructor = null;
        // Marks the document as hosted inside the overview container before it is returned.
        if (isOverview)
            documentConstructor = d => d.OwnerType = DocumentOwnerType.OverviewContainer;

        return Infrastructure.MakeDocument<IDocumentInternal>(TargetDocFactoryId, null, TargetDocId, TargetDocumentContext, documentConstructor);
    }

    #region Переопределения Caliburn

    protected override void OnActivate()
    {
        base.OnActivate();
        (TargetDocument as IActivate)?.Activate();
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    protected override void OnDeactivate(bool close)
    {
        // The target is torn down only on close; otherwise it is just deactivated, so a reactivated
        // overlay keeps its target.
        if (close)
            DisposeTargetDocument();
        else
            (TargetDocument as IDeactivate)?.Deactivate(false);
        base.OnDeactivate(close);
    }

    #endregion

    /// <summary>
    /// Закрыть без сохранения
    /// </summary>
    public void DoClose() => TryClose(false);
    #region Переопределения DocumentBase

    public void Dispose() => DisposeTargetDocument();

    #endregion

    #region Утилиты

    public void DisposeTargetDocument()
    {
        if (TargetDocument == null) return;
        // The target must implement IDocumentBaseInternal and IDeactivate, or these casts throw.
        var documentInternal = (IDocumentBaseInternal)TargetDocument;

        ((IDeactivate)TargetDocument).Deactivate(true);
        // Ownership and parent are cleared so the detached document holds no reference back to
        // this container.
        documentInternal.OwnerType = DocumentOwnerType.None;
        documentInternal.Parent = null;
        TargetDocument = null;
    }

    #endregion
}
