/*
 * Declares the contract of the main application shell, which holds the tab strip, the extra
 * windows and the split area, and through which workspaces and documents are opened, found, moved,
 * activated and closed. A caller can reach a document in several ways: through a holder it already
 * has (the ShowDocumentH overloads), or by a factory, a factory id, a call descriptor or a global
 * document id. The global-id methods are asynchronous and report success as Task<bool>. Button
 * bars on the four docked sides, side panels, popups and workspace singletons are exposed as
 * separate managers. Three events report a removed holder, a new current tab and a new current
 * workspace.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.TmServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Extending Caliburn.Micro's IGuardClose means the framework can ask the shell whether it may
    /// close, so an implementation can veto closing.
    /// </summary>
    public interface IShell : IGuardClose
    {
        /// <summary>
        /// Event typed by the holder that was removed from the shell; its second type argument is
        /// left as object.
        /// </summary>
        EventHandlerCollection<IWorkspaceHolder, object> WorkspaceHolderRemovedEvent { get; }

        /// <summary>
        /// Reports a change of CurrentTabWorkspaceHolder, the holder, while the next event reports
        /// the workspace.
        /// </summary>
        EventHandlerCollection<IWorkspaceHolder, object> CurrentTabChangedEvent { get; }

        /// <summary>
        /// Matches CurrentTabWorkspace: subscribers get the workspace itself rather than the holder
        /// that contains it.
        /// </summary>
        EventHandlerCollection<IWorkspace, object> CurrentTabWorkspaceChangedEvent { get; }


        #region Полноэкранный режим
        
        /// <summary>
        /// Read-write, so full-screen mode is switched by assigning the property rather than by
        /// calling a method.
        /// </summary>
        bool IsFullScreen { get; set; }

        #endregion



        #region Общие поля верхней и боковых панелей

        /// <summary>
        /// One button bar per docked side; TopBar, BottomBar, LeftBar and RightBar are also
        /// gathered into Bars below.
        /// </summary>
        IGridBar TopBar { get; }

        IGridBar BottomBar { get; }

        IGridBar LeftBar { get; }

        IGridBar RightBar { get; }

        /// <summary>
        /// Array form of the side bars, for code that handles the sides in a loop instead of by
        /// name.
        /// </summary>
        IGridBar[] Bars { get; }

        /// <summary>
        /// Subset of the bars that are not empty, so callers can skip sides with nothing to show.
        /// </summary>
        IEnumerable<IGridBar> GetNonEmptyBars();

        #endregion



        #region Боковая панель

        /// <summary>
        /// Side panels are registered, shown and hidden through this manager, by string item id.
        /// </summary>
        ISidePanelManager SidePanelManager { get; }

        #endregion



        #region Всплывающая панель
        IPopupManager PopupManager { get; }
        #endregion


        #region Синглтоны рабочей области
        /// <summary>
        /// Holds workspaces that are kept as singletons; the open methods take an
        /// isSuppressSingleton flag, and IsSuppressSingleton below returns a bool of the same name.
        /// </summary>
        IWorkspaceSingletonManager WorkspaceSingletonManager { get; }
        #endregion


        #region Кнопка вызова главного меню

        /// <summary>
        /// Settable, so the host can replace the main-menu button after the shell is built.
        /// </summary>
        IButton MainMenuButton { get; set; }

        #endregion



        #region Кнопка избранных страниц

        IButton PageBookmarkListButton { get; set; }

        #endregion



        #region Кнопка быстрых дел

        /// <summary>
        /// Typed as object, so any view model or element can serve as the quick-actions button.
        /// </summary>
        object QuickMenuButton { get; set; }

        /// <summary>
        /// Also object: the content shown by the quick-actions button is not bound to one type.
        /// </summary>
        object QuickMenuContent { get; set; }

        #endregion



        #region Кнопка добавления закладок

        IButton AddTabButton { get; set; }

        #endregion

        /// <summary>
        /// Read-only commands for the split area (close, rotate, flip), so the shell keeps the
        /// instances and a view can only bind to them.
        /// </summary>
        System.Windows.Input.ICommand CloseSplitCommand { get; }

        System.Windows.Input.ICommand RotateSplitCommand { get; }

        System.Windows.Input.ICommand FlipSplitCommand { get; }


        #region Управление кнопочными панелями

        /// <summary>
        /// Takes a whole bar as the template, whereas the next overload takes the side, the enabled
        /// flag and the width in cells separately.
        /// </summary>
        void UpdateBar(IGridBar templateBar);
        
        void UpdateBar(Dock dock, bool enabled, int widthInCells);
        
        /// <summary>
        /// Takes the same arguments as the Dock overload of UpdateBar and reports, through the out
        /// parameter, how many items that change would remove, so a caller can warn before applying
        /// it.
        /// </summary>
        void TestUpdateBar(Dock dock, bool enabled, int widthInCells, out int itemCountWillBeRemoved);
        
        /// <summary>
        /// Together with SetBarsState, this drives bar design mode; the item set here can be read
        /// back from BarsDesignItem.
        /// </summary>
        void SetBarsDesignItem(IGridBarItem item);
        
        void SetBarsState(bool isDesignMode);
        
        /// <summary>
        /// Notification hooks for bar edits: an item added, an item removed, or a whole bar
        /// changed.
        /// </summary>
        void OnBarItemAdded(IGridBarItem item);
        
        void OnBarItemRemoved(IGridBarItem item);

        void OnBarModified(IGridBar bar);

        /// <summary>
        /// Read-only counterparts of SetBarsState and SetBarsDesignItem.
        /// </summary>
        bool IsBarsDesignMode { get; }

        IGridBarItem BarsDesignItem { get; }
        #endregion


        #region Функции управления рабочей областью

        void ClearBars();

        void ClearTabItems();

        /// <summary>
        /// Clears the tabs but keeps butItem.
        /// </summary>
        void ClearTabItemsButItem(IWorkspaceHolder butItem);

        /// <summary>
        /// Clears the tabs to the right of borderItem, which marks the boundary.
        /// </summary>
        void ClearTabItemsOnRight(IWorkspaceHolder borderItem);

        void ClearSplitItems();

        void ClearWinItems();

        /// <summary>
        /// Has the same name as IShellView.OrderCheckTabHeaders, the view-side method for tab
        /// headers.
        /// </summary>
        void OrderCheckTabHeaders();

        #endregion


        #region Вкладки и доп.окна с рабочего стола

        /// <summary>
        /// Observable, so the view's tab strip and window list can bind to these collections and
        /// follow additions and removals.
        /// </summary>
        IObservableCollection<IWorkspaceHolder> TabItems { get; }

        IObservableCollection<IWorkspaceHolder> WinItems { get; }

        /// <summary>
        /// Settable; changing it is the event raised through CurrentTabChangedEvent, and
        /// CurrentTabWorkspace below is read-only.
        /// </summary>
        IWorkspaceHolder CurrentTabWorkspaceHolder { get; set; }

        IWorkspace CurrentTabWorkspace { get; }

        void CloseWorkspaceHolder(IWorkspaceHolder holder);

        /// <summary>
        /// Asynchronous, unlike CloseWorkspaceHolder, so callers await the toggle before relying on
        /// the new state.
        /// </summary>
        Task ToggleWorkspaceHolder(IWorkspaceHolder holder);

        Task MoveWorkspaceHolder(IWorkspaceHolder holder, WorkspaceOwnerType newLocation);

        /// <summary>
        /// Takes the same arguments as MoveWorkspaceHolder, so a caller can ask first and then
        /// await the move.
        /// </summary>
        bool CanMoveWorkspaceHolder(IWorkspaceHolder holder, WorkspaceOwnerType newLocation);

        /// <summary>
        /// General form; the Tab and Win variants below target tabs or extra windows explicitly.
        /// </summary>
        void ActivateWorkspaceHolder(IWorkspaceHolder holder, WorkspacePreferences workspacePreferences = null);

        /// <summary>
        /// isAddNextToActive and addWithIndex set where a new tab goes; addWithIndex defaults to -1
        /// when no index is given.
        /// </summary>
        void ActivateTabWorkspaceHolder(IWorkspaceHolder holder, bool isAddNextToActive = false, int addWithIndex = -1);

        void ActivateWinWorkspaceHolder(IWorkspaceHolder holder, WorkspacePreferences workspacePreferences = null);

        int GetTabIndex(IWorkspaceHolder item);

        /// <summary>
        /// Takes only an index with no holder, unlike GetTabIndex, which maps a holder to its
        /// index.
        /// </summary>
        void SetTabIndex(int index);

        void CloseCurrentTab();

        void CloseCurrentExtraWindow();

        void AddTabStartPage();

        void AddExtraWindowStartPage();

        void ActivateNextTab();

        void ActivatePreviousTab();

        /// <summary>
        /// Synchronous, whereas EnsureMainSchemeIsOpen is a Task and has to be awaited.
        /// </summary>
        void EnsureAtLeastOneTabIsOpen();

        Task EnsureMainSchemeIsOpen();

        void ActivateExistedDocument(DocumentWithLocation location);

        /// <summary>
        /// Walks holders from tabs, extra windows and the split area, as the three flags choose,
        /// passing them to action; both the callback and the method return bool.
        /// </summary>
        bool IterateWorkspaceHolders(
            bool withTabs,
            bool withWins,
            bool withSplit,
            Func<IWorkspaceHolder, bool> action);

        /// <summary>
        /// Typed form of IterateWorkspaceHolders: the class constraint on T lets the callback get
        /// the workspace as T next to its holder.
        /// </summary>
        bool IterateWorkspaces<T>(
            bool withTabs,
            bool withWins,
            bool withSplit,
            Func<IWorkspaceHolder, T, bool> action)
            where T : class, IWorkspace;

        /// <summary>
        /// toActivate asks the shell to also bring the workspace forward when it is found.
        /// </summary>
        bool ContainsWorkspace(IWorkspace workspace, bool toActivate);

        /// <summary>
        /// The id is a nullable Guid, so null is an allowed argument; TryFindWorkspace below
        /// returns the result in an out parameter and reports success as bool.
        /// </summary>
        T FindWorkspace<T>(Guid? workspaceId, bool toActivate)
            where T : class, IWorkspace;

        IWorkspace FindWorkspace(Guid? workspaceId, bool toActivate);

        bool TryFindWorkspace<T>(Guid? workspaceId, out T workspace, bool toActivate)
            where T : class, IWorkspace;

        /// <summary>
        /// The callback gets the holder, the workspace, an iteration context and the document typed
        /// as T.
        /// </summary>
        void IterateRegularDocuments<T>(
            Action<IWorkspaceHolder, IWorkspace, DocumentIterationContext, T> callback)
            where T : class, IDocument;

        bool ContainsDocument(IDocument document, bool toActivate);
        #endregion


        #region Открытие новых документов в рабочей области

        /// <summary>
        /// Shows a document that already exists; the overloads below create it from a factory id or
        /// a factory.
        /// </summary>
        void ShowDocumentH(IWorkspaceHolder holder, IDocument doc);

        /// <summary>
        /// iocType, docId and documentContext are optional; proceedDoc receives the created
        /// document so the caller can set it up.
        /// </summary>
        IDocument ShowDocumentH(
            IWorkspaceHolder holder,
            VarKey factoryId,
            Type iocType = null,
            VarKey docId = null,
            object documentContext = null,
            Action<IDocument> proceedDoc = null);

        /// <summary>
        /// Generic form without iocType; proceedDoc gets the document already typed as T.
        /// </summary>
        T ShowDocumentH<T>(
            IWorkspaceHolder holder,
            VarKey factoryId,
            VarKey docId = null,
            object documentContext = null,
            Action<T> proceedDoc = null)
            where T : class, IDocument;

        /// <summary>
        /// Differs from the overload above only in the required iocType, so callers who pass a type
        /// reach this one.
        /// </summary>
        T ShowDocumentH<T>(
            IWorkspaceHolder holder,
            VarKey factoryId,
            Type iocType,
            VarKey docId = null,
            object documentContext = null,
            Action<T> proceedDoc = null)
            where T : class, IDocument;

        IDocument ShowDocumentH(
            IWorkspaceHolder holder,
            IDocFactory factory,
            VarKey docId = null,
            object documentContext = null,
            Action<IDocument> proceedDoc = null);

        /// <summary>
        /// Unlike ShowDocumentH, the holder is only a preference (preferredHolder, null by
        /// default), and isSuppressSingleton is passed through.
        /// </summary>
        T ShowDocument<T>(
            IDocFactory factory,
            IWorkspaceHolder preferredHolder = null,
            VarKey docId = null,
            object documentContext = null,
            bool isSuppressSingleton = false)
            where T : class, IDocument;

        IDocument ShowDocument(
            IDocFactory factory,
            IWorkspaceHolder preferredHolder = null,
            VarKey docId = null,
            object documentContext = null,
            bool isSuppressSingleton = false);

        T ShowDocument<T>(
            VarKey factoryId,
            IWorkspaceHolder preferredHolder = null,
            VarKey docId = null,
            object documentContext = null,
            bool isSuppressSingleton = false)
            where T : class, IDocument;

        IDocument ShowDocument(
            VarKey factoryId,
            IWorkspaceHolder preferredHolder = null,
            VarKey docId = null,
            object documentContext = null,
            bool isSuppressSingleton = false);

        /// <summary>
        /// A DocCallDescriptor takes the place of the separate factory and id arguments.
        /// </summary>
        IDocument ShowDocument(
            DocCallDescriptor descriptor,
            IWorkspaceHolder preferredHolder = null,
            bool isSuppressSingleton = false);

        /// <summary>
        /// activateAfterOpening defaults to true; pass false to open the document without switching
        /// to it.
        /// </summary>
        void OpenDocumentInTab(
            IWorkspaceHolder holder,
            VarKey factoryId,
            VarKey docId = null,
            object documentContext = null,
            bool activateAfterOpening = true,
            bool isSuppressSingleton = false);

        /// <summary>
        /// Has no activation flag, unlike OpenDocumentInTab.
        /// </summary>
        void OpenDocumentInThisTab(
            IWorkspaceHolder holder,
            VarKey factoryId,
            VarKey docId = null,
            object documentContext = null,
            bool isSuppressSingleton = false);

        /// <summary>
        /// Takes no holder, so the target tab is not chosen by the caller.
        /// </summary>
        void OpenDocumentInNewTab(
            VarKey factoryId,
            VarKey docId = null,
            object documentContext = null,
            bool activateAfterOpening = true,
            bool isSuppressSingleton = false);

        /// <summary>
        /// Minimal form: no activation or singleton flags.
        /// </summary>
        void OpenDocumentInNewOrExistingTab(VarKey factoryId, VarKey docId = null, object documentContext = null);

        /// <summary>
        /// Opens by global document id with DocumentOpenOptions; docType defaults to
        /// DocumentType.Undefined, and the awaited bool reports whether a document was opened.
        /// </summary>
        Task<bool> TryOpenDocument(
            DocumentOpenOptions options,
            Guid docId,
            DocumentType docType = DocumentType.Undefined,
            object context = null,
            bool isSuppressSingleton = false);

        Task<bool> OpenDocumentInNewTab(
            Guid globalDocId,
            DocumentType docType = DocumentType.Undefined,
            object documentContext = null,
            bool isSuppressSingleton = false);

        Task<bool> OpenDocumentInThisTab(
            IWorkspaceHolder holder,
            Guid globalDocId,
            DocumentType docType = DocumentType.Undefined,
            object documentContext = null,
            bool isSuppressSingleton = false);

        /// <summary>
        /// Takes an IModalService instead of a holder, so the document goes to an overview, as the
        /// name says, rather than a tab.
        /// </summary>
        Task<bool> OpenDocumentInOverview(
            IModalService modalService,
            Guid globalDocId,
            DocumentType docType = DocumentType.Undefined,
            object documentContext = null,
            bool isSuppressSingleton = false);

        Task<bool> OpenDocumentWithGlobalDocId(
            Guid globalDocId,
            DocumentType docType = DocumentType.Undefined,
            IWorkspaceHolder holder = null,
            object documentContext = null);

        /// <summary>
        /// Async and sync pair with the same arguments; both return DocumentTypeInfo for the id.
        /// </summary>
        Task<DocumentTypeInfo> EnsureDocTypeInfoAsync(
            Guid globalDocId,
            DocumentType docType = DocumentType.Undefined);

        DocumentTypeInfo EnsureDocTypeInfo(
            Guid globalDocId,
            DocumentType docType = DocumentType.Undefined);

        /// <summary>
        /// Argument-free queries the open methods can consult, for example to feed
        /// isSuppressSingleton.
        /// </summary>
        bool IsAlternativeModifierOn();

        bool IsSuppressSingleton();

        #region Открытие двусторонних схем
        Task OpenSchemeInActiveOrNewTab(Guid equipmentId);

        /// <summary>
        /// OpenScheme overloads differ only in how the scheme is named: equipment id, TmAddr,
        /// scheme id, or scheme id plus element id.
        /// </summary>
        Task OpenScheme(DocumentOpenOptions options, Guid equipmentId);

        Task OpenScheme(DocumentOpenOptions options, TmAddr tmAddr);
        Task OpenScheme(DocumentOpenOptions options, int schemeId);

        Task OpenScheme(DocumentOpenOptions options, int schemeId, int elementId);
        #endregion

        #region Открытие карты подстанции
        void OpenMapInNewOrExistingTab(Guid mapPlacemarkId);
        #endregion

        #region Открытие графика изменения аналоговых значений
        /// <summary>
        /// Chart overloads go from one address to a list, then add a preset ChartTimeSpan or an
        /// explicit start and end time, each with a ChartSourceType.
        /// </summary>
        void OpenChartInNewTab(TmAddr tmAddr);

        void OpenChartInNewTab(
            List<TmAddr> tmAddrList);

        void OpenChartInNewTab(
            List<TmAddr> tmAddrList,
            ChartTimeSpan chartTimeSpan,
            ChartSourceType chartSourceType);

        void OpenChartInNewTab(
            List<TmAddr> tmAddrList,
            DateTime startTime,
            DateTime endTime,
            ChartSourceType chartSourceType);
        #endregion

        /// <summary>
        /// Brings up the alarm pages (the open ones, or a new one in a tab when none is open); prepare
        /// runs on each page first, e.g. to set its filter.
        /// </summary>
        Task OpenAlarmPages(Action<IAlarmPage> prepare);


        #region Открытие отчётов
        /// <summary>
        /// Report overloads are chosen by the element type of the list; reportName and tabName are
        /// optional where present.
        /// </summary>
        Task OpenReportInNewTab(TmAddr tmAddr);

        Task OpenReportInNewTab(List<TmAddr> tmAddrList);

        Task OpenReportInNewTab(List<TmEvent> events, string reportName = null, string tabName = null);

        Task OpenReportInNewTab(
            List<TmUnionEventProxy> unionEvents,
            string reportName = null,
            string tabName = null);

        Task OpenReportInNewTab(
            List<TmAlert> alerts,
            string reportName = null);

        Task OpenReportInNewTab(List<TmStatus> statuses);

        Task OpenReportInNewTab(List<TmAnalog> analogs);

        Task OpenReportInNewTab(List<Placard> placards, string reportName = null, string tabName = null);
        
        Task OpenReportInNewTab(FrequencyControlResult controlResult);
        
        Task OpenReportInNewTab(List<OperjRecordDto> operjRecords, string reportName = null, string tabName = null);

        /// <summary>
        /// Opens a report for a switch form given by its Guid.
        /// </summary>
        Task OpenSwitchFormReportInNewTab(Guid formId);
        #endregion

        #region Открытие архива событий
        void OpenEventsArchiveInNewTab(TmAddr tmAddr);

        void OpenEventsArchiveInNewTab(
            IReadOnlyCollection<TmAddr> tmAddrList);

        /// <summary>
        /// time is nullable, tmAddr defaults to null, and classId defaults to 0.
        /// </summary>
        void OpenEventsArchiveInNewTab(
            DateTime? time,
            NearestEventsContext context,
            TmAddr tmAddr = null,
            int classId = 0);
        #endregion


        #region Быстрые дела: сбор тегов ТИТ

        /// <summary>
        /// Asynchronous add, but the list is cleared synchronously by ClearQuickTmTagList.
        /// </summary>
        Task AddToQuickTmTagList(TmAddr tmAddr);

        void ClearQuickTmTagList();

        #endregion


        #region Модель топологии
        /// <summary>
        /// The traces are read from ModelTopologyTraces, set by OpenModelTopologyTrace and reset by
        /// ClearModelTopologyTrace.
        /// </summary>
        List<CimEquipmentTrace> ModelTopologyTraces { get; }
        Task OpenModelTopologyTrace(TmTopologyTraceType type, List<CimEquipmentTrace> traces);
        void ClearModelTopologyTrace();
        #endregion

        #endregion


        #region Добавление и удаление обложек

        /// <summary>
        /// Creates an overlay on a canvas workspace; inputAllowed defaults to true, and
        /// proceedOverlay receives the created overlay.
        /// </summary>
        IOverlayDocument AddOverlay(
            ICanvasWorkspace workspace,
            VarKey factoryId,
            Type iocType = null,
            VarKey docId = null,
            Action<IOverlayDocument> proceedOverlay = null,
            bool inputAllowed = true);

        T AddOverlay<T>(
            ICanvasWorkspace workspace,
            VarKey factoryId = null,
            VarKey docId = null,
            Action<T> proceedOverlay = null,
            bool inputAllowed = true)
            where T : class, IOverlayDocument;

        T AddOverlay<T>(
            ICanvasWorkspace workspace,
            VarKey factoryId,
            Type iocType,
            VarKey docId = null,
            Action<T> proceedOverlay = null,
            bool inputAllowed = true)
            where T : class, IOverlayDocument;

        IOverlayDocument AddOverlay(
            ICanvasWorkspace workspace,
            IDocFactory factory,
            VarKey docId = null,
            Action<IOverlayDocument> proceedOverlay = null,
            bool inputAllowed = true);

        /// <summary>
        /// Attaches an existing overlay, so no factory is needed; linkType defaults to
        /// ToScreenPointForAllDocuments.
        /// </summary>
        void AddOverlay(
            ICanvasWorkspace workspace,
            IOverlayDocument overlay,
            WidgetLinkType linkType = WidgetLinkType.ToScreenPointForAllDocuments);

        #endregion



        #region Добавление и удаление панелей

        /// <summary>
        /// Tile overloads follow the AddOverlay pattern for tiles workspaces: by factory id, typed,
        /// with an explicit iocType, or by factory.
        /// </summary>
        ITileDocument AddTile(
            ITilesWorkspace workspace,
            VarKey factoryId,
            Type iocType = null,
            VarKey docId = null,
            Action<ITileDocument> proceedTile = null);

        T AddTile<T>(
            ITilesWorkspace workspace,
            VarKey factoryId = null,
            VarKey docId = null,
            Action<T> proceedTile = null)
            where T : class, ITileDocument;

        T AddTile<T>(
            ITilesWorkspace workspace,
            VarKey factoryId,
            Type iocType,
            VarKey docId = null,
            Action<T> proceedTile = null)
            where T : class, ITileDocument;

        ITileDocument AddTile(
            ITilesWorkspace workspace,
            IDocFactory factory,
            VarKey docId = null,
            Action<ITileDocument> proceedTile = null);

        #endregion

        void OnGotKeyboardFocus();

        /// <summary>
        /// Hands out the view's top and tab grids, the same two grids IShellView exposes as TopGrid
        /// and TabGrid.
        /// </summary>
        void GetViewParts(out Grid topGrid, out Grid tabGrid);

        IEnumerable<IExtraWindowController> GetExtraWindows();

        bool ExistsExtraWindows();

        void CloseExtraWindows();

        /// <summary>
        /// Awaited, and reports through its bool whether the window was closed, unlike
        /// CloseExtraWindows.
        /// </summary>
        Task<bool> CloseExtraWindowAsync(IExtraWindowController windowController);

        /// <summary>
        /// CanOpenClosedTab takes no arguments, so it can be checked before awaiting
        /// OpenClosedTabAsync.
        /// </summary>
        Task OpenClosedTabAsync();

        bool CanOpenClosedTab();
    }
}
