/*
 * Models one side panel entry that creates its document lazily through the factory, binds it to
 * the manager and tracks whether the panel is open. Show hands the item to the manager. OnShow
 * prepares and activates the document, OnHide deactivates or disposes it, and both report the new
 * state through StateChangedEvent. Appearance options are bits in Flags.
 */
using System;
using AppBaseNs.InfrastructureNs;
using Tin.Core;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.UiBlocks.SidePanels;

internal class SideItem : ModelBase, ISideItem
{
    private ISideDocument _document;
    private bool _isOpened;

    //
    // Свойства
    //

    public SidePanelManager Manager { get; }
    public string ItemId { get; }
    public IDocFactory DocFactory { get; }
    public Sides Side { get; }
    public string Caption { get; set; }
    public SideItemFlags Flags { get; set; }
    public SideItemMarginType MarginType { get; set; }
    public bool IsTakePartInNotifications { get; set; }
    public ISideItem SetDisposeDocumentOnHide() // Реализует IFluent
    {
        // Sets the dispose flag so that OnHide drops the document and the next show builds a new
        // one; returns this so calls can be chained.
        Flags |= SideItemFlags.IsDisposeDocumentOnHide;
        return this;
    }
    public ISideDocument Document => _document;
    public bool IsOpened { get => _isOpened; private set => SetPropertyValue(ref _isOpened, value); }
    public bool StaysOpen => Flags.HasFlag(SideItemFlags.StaysOpen);
    public bool UsesHeader => Flags.HasFlag(SideItemFlags.UsesHeader);
    public bool UsesMaximizeButton => Flags.HasFlag(SideItemFlags.UsesMaximizeButton);
    public bool UsesCloseButton => Flags.HasFlag(SideItemFlags.UsesCloseButton);
    public bool MaximizedOnShow => Flags.HasFlag(SideItemFlags.MaximizedOnShow);
    public bool IsDisposeDocumentOnHide => Flags.HasFlag(SideItemFlags.IsDisposeDocumentOnHide);
    /// <summary>
    /// Raised with true after a successful OnShow and with false after OnHide; the second argument
    /// is null in both places here.
    /// </summary>
    public EventHandlerCollection<bool, object> StateChangedEvent { get; } = new();

    //
    // Конструкторы и методы
    //

    public SideItem(SidePanelManager manager, string itemId, Sides side, IDocFactory docFactory)
    {
        Manager = manager;
        ItemId = itemId;
        Side = side;
        DocFactory = docFactory;
    }

    public bool CanShow()
    {
        return true;
    }

    public void Show()
    {
        Manager.ShowPanelCore(this);
    }

    internal bool OnShow()
    {
        // Обеспечиваем наличие документа
        EnsureDocument();

        // Проверка
        if (_document == null)
        {
            return false;
        }

        // Устанавливаем целевую рабочую область для документов, которые это используют
        SetDocumentTargets();

        // Вызываем OnShow документа
        if (!_document.OnShow())
        {
            // The document may refuse to be shown; it is then neither activated nor marked open,
            // and no event is raised.
            return false;
        }

        // Активируем
        _document.Activate();
        _document.RefreshView();
        IsOpened = true;
        StateChangedEvent.Raise(true, null);
        return true;
    }

    internal void OnHide()
    {
        if (IsDisposeDocumentOnHide)
        {
            DisposeDocument();
        }
        else
        {
            // Without the dispose flag the document stays cached, so its state survives until the
            // panel is shown again.
            _document?.Deactivate(false);
        }
        IsOpened = false;
        StateChangedEvent.Raise(false, null);
    }

    public ISideDocument GetDocument()
    {
        EnsureDocument();
        return _document;
    }

    private void EnsureDocument()
    {
        if (_document != null)
        {
            return;
        }
        // Created once and cached; a factory result that is null or is not an ISideDocument
        // throws.
        if (DocFactory.MakeDocument(null) is not ISideDocument doc)
        {
            throw new ArgumentNullException(nameof(doc));
        }
        // Документ этой панели
        IDocumentBaseInternal di = (IDocumentBaseInternal)doc;
        di.OwnerType = DocumentOwnerType.SidePanelManager;
        di.Parent = Manager;
        // Кэшируем
        _document = doc;
    }

    private void SetDocumentTargets()
    {
        if (_document == null)
        {
            return;
        }
        // Only the first matching case runs, so a document implementing several of these
        // interfaces gets just the workspace holder resolver. Resolvers are lambdas, so each call
        // asks the manager again and sees the current target, e.g. the current tab's workspace in
        // ShellSidePanelManager.
        switch (_document)
        {
            case IUseTargetWorkspaceHolder u:// Приоритет IUseTargetWorkspaceHolder
                u.TargetWorkspaceHolderResolver = () => Manager.GetTargetWorkspaceHolder();
                break;
            case IUseTargetWorkspace u:// IUseTargetWorkspace
                u.TargetWorkspaceResolver = () => Manager.GetTargetWorkspace();
                break;
            case IUseTargetDocument u:// Надо всегда обеспечивать это для IUseTargetDocument (может быть null)
                u.TargetDocumentResolver = () => Manager.GetTargetDocument();
                break;
        }
    }

    public void Dispose()
    {
        DisposeDocument();
    }

    public void DisposeDocument()
    {
        if (_document != null)
        {
            // Owner and parent are cleared and the cache is nulled, so a later GetDocument or
            // OnShow creates a fresh document; with no document this does nothing.
            IDocumentBaseInternal di = (IDocumentBaseInternal)_document;
            _document.Deactivate(true);
            di.OwnerType = DocumentOwnerType.None;
            di.Parent = null;
            _document = null;
        }
    }
}
