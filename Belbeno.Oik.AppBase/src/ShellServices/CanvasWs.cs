/*
 * Hosts one document, the bed, in a canvas workspace, along with overlay widgets, context resource
 * dictionaries, a design mode and a back/forward history of up to ten entries. The bed is the
 * conductor's active item, and each bed change goes through ChangeActiveItem. That method
 * snapshots the outgoing content into history as XML, moves event wiring to the new bed, refreshes
 * the bar and raises BedChangedEvent. History navigation parses a snapshot and replays it through
 * LoaderAdapter, which sets the bed again via DecorateDocumentAndSetBed. Overlays linked to all
 * documents of a type are saved per factory id, while temporary ones travel only inside the
 * workspace XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Utils.Services;
using System.Xml;
using System.Windows.Controls;
using System.Xml.Linq;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;
using Serilog.Events;
using System.Windows.Input;
using LoadOptions = System.Xml.Linq.LoadOptions;
using AppBaseNs.IO;
using WorkspaceTuple = System.ValueTuple<string, int>;
using Tin.Core;
using Tin.Core.Commands;
using AppBaseNs.UiBlocks.ContextMenuNs;
using ItemBase = AppBaseNs.UiBlocks.ContextMenuNs.ItemBase;


namespace AppBaseNs.ShellServices
{
    [ViewType(typeof(CanvasWsView))]
    class CanvasWs : SyncConductor<IDocument>, ICanvasWorkspace, IHaveContextResources, IOverlayContainerOwner, ICanvasWorkspaceInternal, IServiceCollection
    {
        string _workspaceName;
        string _description;
        bool _isViewLoaded;
        bool _isSelected;
        readonly OverlayContainer _overlayContainer;
        ICanvasWorkspaceView _view;
        bool _isServerOfflineOverlayVisible;

        public event EventHandler FocusedOverlayChanged;
        protected InfrastructureNs.Infrastructure Infr { get; private set; }
        /// <summary>
        /// True while the server reports no connection, unless CoreVars.IsOfflineOverlayDisabled is
        /// set. OnActivate sets it, and so does the delayed connection handler. The setter raises a
        /// change only when the value really changes.
        /// </summary>
        public bool IsServerOfflineOverlayVisible
        {
            get => _isServerOfflineOverlayVisible;
            private set
            {
                if (_isServerOfflineOverlayVisible == value) return;
                _isServerOfflineOverlayVisible = value;
                NotifyOfPropertyChange(() => IsServerOfflineOverlayVisible);
            }
        }

        public UiServices.ModalScreen ModalScreen { get; private set; }
        IModalScreen IWorkspace.ModalScreen => ModalScreen;


        public WorkspaceType WorkspaceType => WorkspaceType.Canvas;
        public Guid WorkspaceId { get; set; }
        /// <summary>
        /// The static key and the virtual getter both return "canvas". An override of
        /// GetToolCollectionKey can return another key while the static one stays fixed.
        /// </summary>
        public static string ToolCollectionKey => "canvas";
        public virtual string GetToolCollectionKey() => ToolCollectionKey;

        #region DisplayName/WorkspaceName

        /// <summary>
        /// Reading the Caliburn.Micro display name returns the short name built from
        /// ShortDisplayNameType. Writing it stores the value as the workspace name, so reading it
        /// back can give a different string, such as the bed's content name when the type is
        /// Content.
        /// </summary>
        public override string DisplayName
        {
            get => GetShortDisplayName();
            set => SetWorkspaceName(value, true);
        }

        public string WorkspaceName
        {
            get => _workspaceName;
            set => SetWorkspaceName(value, true);
        }

        public DisplayNameType ShortDisplayNameType { get; set; }
        
        /// <summary>
        /// Equal values are ignored. With notify true, the four name properties that read
        /// _workspaceName are refreshed; with false, the field changes without any notification.
        /// </summary>
        protected virtual void SetWorkspaceName(string value, bool notify)
        {
            if (value == _workspaceName) return;
            _workspaceName = value;
            if (!notify) return;
            NotifyOfPropertyChange(() => WorkspaceName);
            NotifyOfPropertyChange(() => DisplayName);
            NotifyOfPropertyChange(() => ShortDisplayName);
            NotifyOfPropertyChange(() => FullDisplayName);
        }

        #endregion

        public string ShortDisplayName => GetShortDisplayName();
        public string FullDisplayName => GetFullDisplayName();
        public Uri IconUri => GetIconUri();
        public bool IsIcon => IconUri != null;

        protected virtual string GetShortDisplayName() => GetDisplayName(ShortDisplayNameType, true);
        protected virtual string GetFullDisplayName() => GetDisplayName(ShortDisplayNameType, false);

        /// <summary>
        /// Both the short and the full name use ShortDisplayNameType; isShort only picks the bed's
        /// short or full name. E.g. with no workspace name, RuntimeNpp 7 and a bed short name
        /// "Report": IdentityAndContent gives "7:Report", Content gives "Report", and any other
        /// type gives "7". Content yields null when there is no bed.
        /// </summary>
        string GetDisplayName(DisplayNameType type, bool isShort)
        {
            switch (type)
            {
                case DisplayNameType.IdentityAndContent:
                    return $"{GetDisplayNameForIdentity()}:{GetDisplayNameForContent(isShort)}";
                case DisplayNameType.Content:
                    return GetDisplayNameForContent(isShort);
                default:
                    return GetDisplayNameForIdentity();
            }
        }

        string GetDisplayNameForIdentity()
        {
            // Falls back to the RuntimeNpp number as text when no workspace name has been set.
            return _workspaceName ?? (RuntimeNpp.ToString());
        }

        string GetDisplayNameForContent(bool isShort)
        {
            if (Bed == null) return null;
            return isShort ? Bed.ShortDisplayName : Bed.FullDisplayName;
        }

        protected virtual Uri GetIconUri()
        {
            return Bed?.IconUri;
        }

        /// <summary>
        /// Refreshes every bound name form and the icon at once; WorkspaceName and Description are
        /// not touched.
        /// </summary>
        public virtual void NotifyOfDisplayPropertiesChange()
        {
            NotifyOfPropertyChange(() => DisplayName);
            NotifyOfPropertyChange(() => ShortDisplayName);
            NotifyOfPropertyChange(() => FullDisplayName);
            NotifyOfPropertyChange(() => IconUri);
        }

        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// Returns true when the id is assigned (not empty).
        /// </summary>
        public bool HasIdentity() => !WorkspaceId.Equals(Guid.Empty);

        /// <summary>
        /// Matches when no id is given or when the given id equals WorkspaceId; only a different
        /// non-null id returns false.
        /// </summary>
        public bool IsTrue(Guid? id)
        {
            if (id.HasValue
                && !id.Value.Equals(WorkspaceId))
                return false;

            return true;
        }

        #region BedChanged

        /// <summary>
        /// Raised at the end of ChangeActiveItem with the new bed, possibly null, and a null
        /// argument.
        /// </summary>
        public EventHandlerCollection<IDocument, object> BedChangedEvent { get; } = new();

        #endregion

        /// <summary>
        /// Both numbers are drawn once per instance at construction. RuntimeNpp feeds the identity
        /// name, the log lines and the ModalScreen.
        /// </summary>
        public int RuntimeId { get; } = GlobalUtil.NextRuntimeId();
        public int RuntimeNpp { get; } = GlobalUtil.NextRuntimeId2();

        readonly Resources.IContextResourceManager _contextResourceManager = Resources.ContextResourceManager.Instance;
        
        /// <summary>
        /// _contextResourcesIndex is the wanted resource set and _loadedContextResourcesIndex the
        /// one last pushed into the view; -1 means none. EnsureContextResources compares the two,
        /// so nothing is applied until the wanted index differs from the loaded one.
        /// </summary>
        int _contextResourcesIndex = -1;
        int _loadedContextResourcesIndex = -1;
        bool _isBarVisible = true;
        Guid _globalDocId = Guid.Empty;

        /// <summary>
        /// History snapshots, newest at index 0, capped at ten by AddToHistory.
        /// _historyCurrentItemIndex is -1 while live content is shown; otherwise it is the index of
        /// the snapshot last shown by navigation.
        /// </summary>
        readonly List<HistoryItem> _historyItems = new List<HistoryItem>(10);
        int _historyCurrentItemIndex = -1;

        public CanvasWs()
        {
            ShortDisplayNameType = DisplayNameType.Content;
            _overlayContainer = new OverlayContainer(this);
            ModalScreen = new UiServices.ModalScreen(RuntimeNpp);
            // GoCommand takes a bool: true navigates forward and false back. Its CanExecute is
            // refreshed through InvalidateRequerySuggested after each navigation. The history-item
            // command takes the snapshot index that the context menu items carry.
            GoCommand = RelayCommand.Create<bool>(
                (async isForward => await GoDirection(isForward)),
                (isForward => CanGoDirection(isForward)));
            _goToHistoryItemCommand = RelayCommand.Create<int>(async index => await GoToHistoryItem(index));
            // Caliburn.Micro runs OnInitialize before the first OnActivate, so Infr is already set
            // when OnActivate reads ServerService.
            Activate();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            var infrSrc = IoC.Get<IInfrastructure>();
            Infr = (InfrastructureNs.Infrastructure)infrSrc;
        }

        protected override void OnActivate()
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => $"CanvasWs[{RuntimeNpp}]: OnActivate()");
            base.OnActivate();
            _overlayContainer.Activate();
            // With the overlay disabled, the flag is forced off and no connection handler is
            // added. Otherwise the flag starts from the current connection state and follows
            // IsConnectedDelayedChanged until OnDeactivate removes the handler.
            if (CoreVars.IsOfflineOverlayDisabled) IsServerOfflineOverlayVisible = false;
            else
            {
                var server = Infr.ServerService;
                IsServerOfflineOverlayVisible = !server.IsConnected;
                server.IsConnectedDelayedChanged.AddHandler(OnIsConnectedChanged);
            }

            // A modal screen suspended by a non-closing deactivation is resumed here.
            ModalScreen?.Resume();
        }

        protected override void OnDeactivate(bool close)
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => $"CanvasWs[{RuntimeNpp}]: OnDeactivate({close})");
            // Closing deactivates the modal screen for good; a plain deactivation only suspends
            // it, so that OnActivate can resume it.
            if (ModalScreen != null)
            {
                if (close) ModalScreen.Deactivate(true);
                else ModalScreen.Suspend();
            }

            _overlayContainer.Deactivate(close);
            // Removes the handler added in OnActivate; each activation adds it again.
            Infr.ServerService.IsConnectedDelayedChanged.RemoveHandler(OnIsConnectedChanged);

            base.OnDeactivate(close);
        }

        private void OnIsConnectedChanged(bool isConnected)
        {
            if (CoreVars.IsOfflineOverlayDisabled) return;
            IsServerOfflineOverlayVisible = !isConnected;
        }

        public override void CanClose(Action<bool> callback)
        {
            base.CanClose(callback);
        }


        protected override void OnViewAttached(object view, object context)
        {
            // A workspace accepts one view: attaching the same view again is allowed, but a
            // different view throws. The view must implement ICanvasWorkspaceView, or ThrowIfNull
            // fails.
            if (_view != null && view != _view) throw new SystemException("ERROR");

            _view = view as ICanvasWorkspaceView;
            ArgumentNullException.ThrowIfNull(_view, nameof(ICanvasWorkspaceView));
        }


        protected override void OnViewLoaded(object view)
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => $"CanvasWs[{RuntimeNpp}]: OnViewLoaded() beg");
            // Loading may happen only once. _isViewLoaded gates context resources, the resource
            // step in WireBed, ExecuteAfterViewLoad and WaitViewLoadedAsync.
            if (_isViewLoaded) throw new SystemException("ERROR");
            _isViewLoaded = true;

            _view.OnModelLoaded(this);
            // Applies the resource index recorded before load, e.g. one set through the
            // ContextResourcesIndex setter during deserialization.
            EnsureContextResources();

            var holder = TryGetWorkspaceHolder();
            // A holder that locks its bed disables history for this workspace permanently; nothing
            // in this class turns history back on.
            if (holder != null && holder.IsBedLocked) TurnOffHistory();


            // The bar can be created only now, when both a bed and a holder exist; otherwise
            // creation waits for the next bed change.
            ProceedWorkspaceBar();

            // Runs pending ExecuteAfterViewLoad and WaitViewLoadedAsync handlers; each one removes
            // itself on its first call.
            ViewLoaded?.Invoke(this, new ViewAttachedEventArgs { View = _view });
        }

        /// <summary>
        /// Returns the single attached view whatever context is asked for, and null before
        /// attachment.
        /// </summary>
        public override object GetView(object context = null)
        {
            return _view;
        }
        
        //ContextResources

        public int ContextResourcesIndex
        {
            get => _contextResourcesIndex;
            // Only records the index; resources reach the view on the next EnsureContextResources,
            // for example in OnViewLoaded.
            set => SetContextResources(value, false);
        }

        /// <summary>
        /// Установка наборов ресурсов контекста страницы
        /// </summary>
        /// <param name="index"> индекс ресурса или -1</param>
        /// <param name="toLoadResources">если true - то ресурсы будут перезагружены</param>
        public void SetContextResources(int index, bool toLoadResources)
        {
            // Non-negative indexes are normalized by the manager and negatives collapse to -1. An
            // index equal to the current one returns before any load, even when toLoadResources is
            // true.
            index = index >= 0 ? _contextResourceManager.GetValidIndex(index) : -1;   //! index может быть меньше 0.

            if (index == _contextResourcesIndex) return;
            _contextResourcesIndex = index;

            if (!toLoadResources) return;

            EnsureContextResources();
        }


        public void ShiftContextResources(bool toLoadResources = true)
        {
            // Cycles through the sets: with Count 3, current 2 becomes 3 and wraps to 0, and
            // current -1 becomes 0. Unlike SetContextResources, the result is stored without an
            // equality check, after GetValidIndex has normalized it.
            int index = _contextResourcesIndex + 1;
            // если достигнут последний зарезервированный индекс и следующего ресурса нет, то начать с 0
            if (index < 0 || index >= _contextResourceManager.Count)
            {
                index = 0;
            }

            index = _contextResourceManager.GetValidIndex(index);
            _contextResourcesIndex = index;

            if (!toLoadResources) return;

            EnsureContextResources();
        }


        public void RemoveContextResources()
        {
            // Wants no resource set, so EnsureContextResources hands the view null if a set was
            // loaded.
            _contextResourcesIndex = -1;
            EnsureContextResources();
        }


        public void EnsureContextResources()
        {
            // Nothing is pushed before the view loads; OnViewLoaded calls this again. A wanted
            // index equal to the loaded one is skipped, and a negative index replaces the view's
            // resources with null.
            if (!IsViewLoaded) return;

            int index = _contextResourcesIndex;
            if (index == _loadedContextResourcesIndex) return;

            _view?.ReplaceContextResources(index < 0 ? null : _contextResourceManager.TryGetDictionary(index));
            _loadedContextResourcesIndex = index;
        }

        private event EventHandler<ViewAttachedEventArgs> ViewLoaded;

        /// <summary>
        /// Returns true when the handler ran at once because the view was already loaded. Returns
        /// false when the handler is null or was queued for ViewLoaded. The queued local function
        /// unsubscribes itself, so the handler runs only once.
        /// </summary>
        public bool ExecuteAfterViewLoad(EventHandler<ViewAttachedEventArgs> handler)
        {
            if (handler == null) return false;

            if (_isViewLoaded)
            {
                handler(this, new ViewAttachedEventArgs {View = _view});
                return true;

            }

            ViewLoaded += OnViewAttachedForExecute;
            return false;

            void OnViewAttachedForExecute(object s, ViewAttachedEventArgs e)
            {
                ViewLoaded -= OnViewAttachedForExecute;
                handler(s, e);
            }
        }


        /// <summary>
        /// Completes immediately when the view is already loaded, otherwise on the next ViewLoaded;
        /// the local handler unsubscribes before completing the task.
        /// </summary>
        public Task WaitViewLoadedAsync()
        {
            var taskSource = new TaskCompletionSource<object>();

            if (_isViewLoaded)
            {
                taskSource.SetResult(null);
            }
            else ViewLoaded += OnViewAttachedForWait;

            return taskSource.Task;

            void OnViewAttachedForWait(object s, ViewAttachedEventArgs e)
            {
                ViewLoaded -= OnViewAttachedForWait;
                taskSource.SetResult(null);
            }
        }
        
        /// <summary>
        /// A workspace without a Caliburn.Micro parent counts as loose, and ChangeActiveItem then
        /// skips the tab-header check.
        /// </summary>
        public bool IsLoose() => Parent == null;
        

        #region OwnerType, TryGetWorkspaceHolder

        
        
        
        /// <summary>
        /// None when there is no parent or the parent is not an IWorkspaceHolder.
        /// </summary>
        public WorkspaceOwnerType OwnerType => TryGetWorkspaceHolder()?.OwnerType ?? WorkspaceOwnerType.None;

        public IWorkspaceHolder TryGetWorkspaceHolder()
        {
            if (Parent is IWorkspaceHolder holderAgain)
            {
                return holderAgain;
            }

            return null;
        }

        #endregion

        public bool IsViewLoaded => _isViewLoaded;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }


        /// ===========================================================================================
        #region WorkspaceBar

        WorkspaceBar _bar;

        public IWorkspaceBar Bar => _bar;

        public bool IsBarVisible
        {
            get => _isBarVisible;
            private set => this.SetPropertyValue(ref _isBarVisible, value);
        }

        /// <summary>
        /// Does nothing without a bed. The bar is created once, the first time both a bed and a
        /// holder exist. After that, each call passes the current bed to the bar and recomputes
        /// IsBarVisible.
        /// </summary>
        void ProceedWorkspaceBar()
        {
            if (Bed == null) return;

            if (_bar == null)
            {
                var holder = TryGetWorkspaceHolder();
                if (holder == null) return;
                _bar = WorkspaceBar.TryCreate(holder, this);
                NotifyOfPropertyChange(() => Bar);
            }

            _bar.ProceedChange(Bed);

            ValidateBarState();
        }

        /// <summary>
        /// Also refreshes IsRelevantDesignMode, so the widgets-screen path of that setter, which
        /// raises no change itself, is reported here. The bar hides when there is no bed, and for a
        /// widgets-screen bed while its design mode is on; any other bed shows it.
        /// </summary>
        void ValidateBarState()
        {
            NotifyOfPropertyChange(() => IsRelevantDesignMode);

            var isBarVisible = false;
            if (Bed != null)
            {
                if (Bed is IHaveWidgetsScreen)
                {
                    isBarVisible = !IsRelevantDesignMode;
                }
                else
                {
                    isBarVisible = true;
                }
            }

            IsBarVisible = isBarVisible;
        }

        #endregion

        /// ===========================================================================================
        #region Design tools

        public ICommand ExitDesignModeWithSaveCommand { get; private set; }
        public ICommand ExitDesignModeWithoutSaveCommand { get; private set; }
        public CommandItem ToggleWidgetListCommand { get; private set; }
        public bool IsWidgetListVisible { get; private set; }
        public IWidgetList4CanvasDocument WidgetList { get; private set; }

        #endregion

        /// ===========================================================================================
        #region Design mode

        public bool CanRelevantDesignMode
        {
            get
            {
                // Widget receivers never offer design mode. Otherwise a holder must exist and
                // report IsContentLocked as false; with no holder, the null comparison is false.
                if (Bed is IWidgetsReceiver) return false;
                return TryGetWorkspaceHolder()?.IsContentLocked == false;
            }
        }

        /// <summary>
        /// Design state has two homes: a bed with its own widgets screen keeps it there, and every
        /// other bed uses _isDesignMode together with the workspace overlays.
        /// </summary>
        public bool IsRelevantDesignMode
        {
            get
            {
                if (Bed is IHaveWidgetsScreen widgetsHolder) return widgetsHolder.WidgetsScreen.IsDesignMode;
                return _isDesignMode;
            }
            set
            {
                // On entry the exit choice defaults to save and the design commands are created.
                // On exit, _designModeExitWithSave, which the two exit commands set, picks between
                // the screen's save and discard exits.
                if (Bed is IHaveWidgetsScreen widgetsHolder)
                {
                    if (value == widgetsHolder.WidgetsScreen.IsDesignMode) return;

                    if (value)
                    {
                        widgetsHolder.WidgetsScreen.IsDesignMode = true;
                        _designModeExitWithSave = true;
                        EnsureDesignTools();
                    }
                    else if (_designModeExitWithSave) widgetsHolder.WidgetsScreen.ExitDesignModeWithSave();
                    else widgetsHolder.WidgetsScreen.ExitDesignModeWithoutSave();

                    ValidateBarState();
                    return;
                }

                // For every other bed, the overlay-based IsDesignMode does the work.
                IsDesignMode = value;
            }
        }

        bool _isDesignMode;
        public bool IsDesignMode
        {
            get => _isDesignMode;
            set
            {
                if (value == _isDesignMode) return;

                // While a widgets-screen bed is active this setter changes nothing, because that
                // bed keeps its own mode and IsRelevantDesignMode handles it.
                if (Bed is IHaveWidgetsScreen) return;

                _isDesignMode = value;
                OnDesignModeChanged(value);
                NotifyOfPropertyChange(() => IsDesignMode);

                ValidateBarState();
            }
        }

        bool _designModeExitWithSave;

        /// <summary>
        /// Entering resets the modified flags and the pending-removal mark, so only edits made in
        /// this session count, and defaults the exit to save. Leaving with save writes the per-type
        /// overlays if anything stored changed. Leaving without save rebuilds the stored overlays
        /// from the factory definition, dropping the edits, but only when something would have
        /// needed saving.
        /// </summary>
        void OnDesignModeChanged(bool newValue)
        {
            if (newValue)
            {
                _designModeExitWithSave = true;
                ClearOverlaysEditFlags();
                EnsureDesignTools();
            }
            else
            {
                if (_designModeExitWithSave) SaveOverlaysIfNeed();
                else if (IsNeedOverlaysToSave()) ReloadOverlays();
            }
        }

        /// <summary>
        /// Builds the commands once; a non-null ToggleWidgetListCommand marks them as built. The
        /// exit commands set the save choice before clearing IsRelevantDesignMode, and both
        /// OnDesignModeChanged and the widgets-screen path read that choice.
        /// </summary>
        void EnsureDesignTools()
        {
            if (ToggleWidgetListCommand != null) return;

            ExitDesignModeWithSaveCommand = new RelayCommand(_ => { _designModeExitWithSave = true; IsRelevantDesignMode = false; });
            ExitDesignModeWithoutSaveCommand = new RelayCommand(_ => { _designModeExitWithSave = false; IsRelevantDesignMode = false; });

            ToggleWidgetListCommand = new CommandItem
            {
                Command = new RelayCommand(_ =>
                {
                    IsWidgetListVisible = !IsWidgetListVisible;
                    NotifyOfPropertyChange(() => IsWidgetListVisible);
                    UpdateDesignTools();
                })
            };

            NotifyOfPropertyChange(() => ExitDesignModeWithSaveCommand);
            NotifyOfPropertyChange(() => ExitDesignModeWithoutSaveCommand);
            NotifyOfPropertyChange(() => ToggleWidgetListCommand);

            UpdateDesignTools();
        }

        /// <summary>
        /// Sets the toggle's glyph and tooltip for the current list state; the first time the list
        /// opens, it is also created.
        /// </summary>
        void UpdateDesignTools()
        {
            if (!IsWidgetListVisible)
            {
                ToggleWidgetListCommand.Glyph = '\xE11E';
                ToggleWidgetListCommand.ToolTipContent = "Открыть список виджетов для добавления";
                return;
            }

            EnsureWidgetList();

            ToggleWidgetListCommand.Glyph = '\xE11B';
            ToggleWidgetListCommand.ToolTipContent = "Закрыть список виджетов";
        }

        /// <summary>
        /// Resolves and activates the widget list once, on first display, and keeps it afterwards.
        /// </summary>
        void EnsureWidgetList()
        {
            if (WidgetList != null) return;

            WidgetList = IoC.Get<IWidgetList4CanvasDocument>();
            WidgetList.Activate();

            NotifyOfPropertyChange(() => WidgetList);
        }

        #endregion


        /// ===========================================================================================

        public IDocument GetCurrentDocument()
        {
            // ActiveItem may be a decorator produced by Infr.DecorateDocument; in that case the
            // wrapped document is returned.
            IDocument doc = ActiveItem;
            if (doc is IDocumentDecorator decorator) doc = decorator.Document;
            return doc;
        }

        public void ActivateExistedDocument(DocumentWithLocation location)
        {
            IDocument doc;
            var d = location.Decorator;
            // The decorator is preferred because the bed is held in its decorated form. A location
            // with neither, or whose object is not an IDocument, is ignored.
            doc = (d ?? location.Document) as IDocument;
            if (doc == null) return;

            ActivateBed(doc);
        }

        /// ===========================================================================================
        #region History

        public Guid GlobalDocId
        {
            get => _globalDocId;
            // Any non-empty id makes the workspace a global document, which locks the bed through
            // IsBedLocked and disables history for good. Setting Guid.Empty later unlocks the bed
            // but does not enable history again.
            set
            {
                _globalDocId = value;
                if (IsGlobalDocument) TurnOffHistory();
            }
        }

        public bool IsGlobalDocument => !GlobalDocId.Equals(Guid.Empty);
        
        bool _isBedLocked;

        public bool IsBedLocked
        {
            // The bed counts as locked if either the flag is set or the workspace is a global
            // document, so setting false does not unlock a global document.
            get => _isBedLocked || IsGlobalDocument;
            set
            {
                _isBedLocked = value;
                if (_isBedLocked) TurnOffHistory();
            }
        }
        
        /// <summary>
        /// Resets the name type to Content, decorates the document through Infr and makes the
        /// result the bed, which runs ChangeActiveItem. A result that is not an IDocument becomes a
        /// null bed. Afterwards Clear drops all overlays, Custom rebuilds the per-type stored set,
        /// and any other value keeps the current overlays.
        /// </summary>
        public void DecorateDocumentAndSetBed(IDocumentBase doc, ChangeOverlays changeOverlays)
        {
            ShortDisplayNameType = DisplayNameType.Content;
            doc = Infr.DecorateDocument(doc);

            var docRole = doc as IDocument;

            Bed = docRole;

            //виджеты для экрана не используются. они создаются виджетным menu-экраном 
            if (docRole is IHaveWidgetsScreen) return;

            switch (changeOverlays)
            {
                case ChangeOverlays.Clear:
                    RemoveOverlays();
                    break;
                case ChangeOverlays.Custom:
                    //подгружаем (если предопределены или из БД)
                    ReloadOverlays();
                    break;
            }
        }

        #endregion

        /// ===========================================================================================
        #region Bed
        
        public IDocument Bed
        {
            get => ActiveItem;
            set
            {
                // Assigning the same reference is a no-op even when locked. A locked workspace
                // accepts its first bed but throws when an existing bed would be replaced.
                var bed = ActiveItem;
                if (ReferenceEquals(bed, value)) return;
                if (IsBedLocked)
                {
                    if (bed != null) throw new SystemException($"Страница не разрешает загружать другое содержимое");
                }

                this.ActivateItem(value);
            }
        }
        
        public void ActivateBed(IDocument bed)
        {
            Bed = bed;
        }

        protected override void ChangeActiveItem(IDocument newItem, bool closePrevious)
        {
            // The snapshot must be taken before the base call replaces ActiveItem, because
            // AddToHistory serializes whatever the bed is at that moment. No snapshot is taken for
            // the first bed or when the same bed is activated again.
            if (!ReferenceEquals(newItem, _lastWiredBed) && (_lastWiredBed != null))
            {
                AddToHistory();
            }

            base.ChangeActiveItem(newItem, closePrevious);

            // Detaches the handlers from the outgoing bed, and WireBed then attaches them to the
            // new one; for the same bed, both steps are skipped.
            if (!ReferenceEquals(newItem, _lastWiredBed) && (_lastWiredBed != null)) UnWireBed();

            WireBed();

            ProceedWorkspaceBar();
            NotifyOfPropertyChange(() => Bed);

            // Under Identity naming the display name and the short name do not read the bed, so no
            // change is raised for them.
            if (ShortDisplayNameType != DisplayNameType.Identity)
            {
                NotifyOfPropertyChange(() => DisplayName);
                NotifyOfPropertyChange(() => ShortDisplayName);
            }

            NotifyOfPropertyChange(() => FullDisplayName);
            NotifyOfPropertyChange(() => IconUri);

            BedChangedEvent.Raise(Bed, null);

            // The shell's tab-header recheck runs only when the view is loaded and the workspace
            // has a parent.
            if (IsViewLoaded && !IsLoose()) Infr.Shell.OrderCheckTabHeaders();
        }

        protected override void OnActivationProcessed(IDocument item, bool success)
        {
            base.OnActivationProcessed(item, success);
        }

        #endregion

        #region Bed context resources
        IDocument _lastWiredBed;

        /// <summary>
        /// Subscribes once per bed and remembers it in _lastWiredBed, which ChangeActiveItem also
        /// uses to detect a real bed change. After the view has loaded, a bed that names a parent
        /// resource set, index 0 or more, switches the workspace to that set at once.
        /// </summary>
        void WireBed()
        {
            var bed = Bed;
            if (bed == null) return;
            if (bed == _lastWiredBed) return;

            bed.PropertyChanged += BedOnPropertyChanged;
            bed.EnsureParentContextResourcesEvent.AddHandler(BedOnEnsureParentContextResourcesEvent);

            _lastWiredBed = bed;

            if (!_isViewLoaded) return;

            if (bed.ParentContextResourcesIndex >= 0)
                SetContextResources(bed.ParentContextResourcesIndex, true);
        }

        void UnWireBed()
        {
            if (_lastWiredBed == null) return;
            _lastWiredBed.PropertyChanged -= BedOnPropertyChanged;
            _lastWiredBed.EnsureParentContextResourcesEvent.RemoveHandler(BedOnEnsureParentContextResourcesEvent);
            _lastWiredBed = null;
        }

        /// <summary>
        /// Lets the bed request a resource set for the workspace at any time; negative requests are
        /// ignored rather than clearing the resources.
        /// </summary>
        private void BedOnEnsureParentContextResourcesEvent(int resourcesIndex, object dummy)
        {
            if (resourcesIndex < 0) return;
            SetContextResources(resourcesIndex, true);
        }

        /// <summary>
        /// Forwards only the bed properties this class derives names from. FullDisplayName and
        /// IconUri are always forwarded. ShortDisplayName is forwarded, together with DisplayName,
        /// only when the naming type includes content.
        /// </summary>
        private void BedOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "FullDisplayName")
            {
                NotifyOfPropertyChange(() => FullDisplayName);
            }
            else if (propertyChangedEventArgs.PropertyName == "IconUri")
            {
                NotifyOfPropertyChange(() => IconUri);
            }
            else if (ShortDisplayNameType != DisplayNameType.Identity)
            {
                if (propertyChangedEventArgs.PropertyName == "ShortDisplayName")
                {
                    NotifyOfPropertyChange(() => ShortDisplayName);
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }

        #endregion

        /// ===========================================================================================
        #region Overlay

        public IObservableCollection<IOverlayDocument> Overlays => _overlayContainer.Items;

        IOverlayDocument _focusedOverlay;

        /// <summary>
        /// Setting a value activates it in the overlay container, and the view is asked to make it
        /// visible when it is non-null. A null value still reaches the container, the view's focus
        /// callback and FocusedOverlayChanged.
        /// </summary>
        public IOverlayDocument FocusedOverlay
        {
            get => _focusedOverlay;
            set
            {
                if (ReferenceEquals(_focusedOverlay, value)) return;

                _focusedOverlay = value;

                ActivateOverlayContainerItem(value);

                _view?.OnFocusedOverlayChanged(value);

                NotifyOfPropertyChange(() => FocusedOverlay);
                FocusedOverlayChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Marks the start of a design session: every overlay becomes unmodified and earlier
        /// removals are forgotten.
        /// </summary>
        void ClearOverlaysEditFlags()
        {
            foreach (var overlay in Overlays)
            {
                overlay.IsModified = false;
            }

            _isNeedSaveOverlays = false;
        }

        /// <summary>
        /// Passes the whole overlay collection to Infr.SaveOverlaysForDocType, keyed by the bed's
        /// FactoryId. Every overlay is then marked as existing, so none counts as new on the next
        /// check.
        /// </summary>
        public void SaveOverlaysIfNeed()
        {
            if (!IsNeedOverlaysToSave()) return;

            SaveOverlaysForDocType();

            foreach (var overlay in Overlays)
            {
                overlay.MarkAsExists();
            }

            Infr.ToastService.Show(this._view, "Виджеты сохранены");
        }

        bool _isNeedSaveOverlays;

        /// <summary>
        /// Only overlays stored for every document of the type count. Any overlay that differs
        /// in a stored way needs a save: new, relinked (old or new link stored) or modified.
        /// </summary>
        bool IsNeedOverlaysToSave()
        {
            // E.g. a new temporary overlay needs no save. A stored overlay switched to temporary
            // does need one, and an existing stored overlay needs one only when IsModified is set.
            // A pending removal recorded by OnRemoveOverlay answers true at once.
            if (_isNeedSaveOverlays) return true;
            foreach (var overlay in Overlays)
            {
                if (!overlay.IsExists)
                {
                    if (IsStorageSubject(overlay.LinkType)) return true;
                    continue;
                }
                if (overlay.LinkType != overlay.SavedLinkType)
                {
                    if (IsStorageSubject(overlay.LinkType) || IsStorageSubject(overlay.SavedLinkType)) return true;
                    continue;
                }
                if (overlay.IsModified && IsStorageSubject(overlay.LinkType)) return true;
            }

            return false;
        }

        /// <summary>
        /// Only this link type is stored per document type; ToScreenPointTemporary overlays live
        /// only in the workspace XML.
        /// </summary>
        static bool IsStorageSubject(WidgetLinkType linkType) => linkType == WidgetLinkType.ToScreenPointForAllDocuments;


        /// <summary>
        /// The container receives null as well; only a real item is passed on to the view to be
        /// made visible.
        /// </summary>
        void ActivateOverlayContainerItem(IOverlayDocument item)
        {
            _overlayContainer.ActivateItem(item);

            if (item == null) return;
            _view?.EnsureOverlayVisible(item);
        }

        /// <summary>
        /// The default link makes a new overlay a stored, per-type one, so IsNeedOverlaysToSave
        /// reports it until it is saved.
        /// </summary>
        public void AddOverlay(IOverlayDocument item, WidgetLinkType linkType = WidgetLinkType.ToScreenPointForAllDocuments)
        {
            item.LinkType = linkType;
            ActivateOverlay(item);
        }

        public void ActivateOverlay(IOverlayDocument item)
        {
            ActivateOverlayContainerItem(item);
        }

        public void RemoveOverlay(IOverlayDocument item, bool uiMode = true)
        {
            // Closes the overlay in the container; OnRemoveOverlay then decides whether the
            // removal must be saved.
            _overlayContainer.DeactivateItem(item, true);
            OnRemoveOverlay(item);
        }

        void IOverlayContainerOwner.OnRemoveOverlay(IOverlayDocument item) => OnRemoveOverlay(item);

        /// <summary>
        /// After a removal, IsNeedOverlaysToSave has no overlay left to inspect. So a stored
        /// overlay that already existed sets _isNeedSaveOverlays instead, while new or temporary
        /// overlays need nothing.
        /// </summary>
        private void OnRemoveOverlay(IOverlayDocument item)
        {
            if (!item.IsExists) return;

            if (IsStorageSubject(item.SavedLinkType)) _isNeedSaveOverlays = true; //отметка, что при выходе из дизайнерского режима надо перечитать оверлеи из экрана
        }

        /// <summary>
        /// Closes and empties the container, then reactivates it so that later overlays are added
        /// to an active container.
        /// </summary>
        void RemoveOverlays()
        {
            _overlayContainer.Deactivate(true);
            if (_overlayContainer.Items.Count > 0)
            {
                JoLog.Write(LogEventLevel.Information, 99, 10, () => $"what a fuck");
                _overlayContainer.Items.Clear();
            }

            _overlayContainer.Activate();
        }

        void ReloadOverlays()
        {
            var overlays = CreateCustomOverlays();
            ReplaceOverlays(overlays);
        }

        /// <summary>
        /// Clears the container the same way as RemoveOverlays, then adds the new set, if any,
        /// before reactivating; passing null simply empties the overlays.
        /// </summary>
        void ReplaceOverlays(IEnumerable<IOverlayDocument> overlays)
        {
            _overlayContainer.Deactivate(true);
            if (_overlayContainer.Items.Count > 0)
            {
                JoLog.Write(LogEventLevel.Information, 99, 10, () => $"what a fuck");
                _overlayContainer.Items.Clear();
            }
            if (overlays != null)
            {
                _overlayContainer.Items.AddRange(overlays);
            }
            _overlayContainer.Activate();
        }

        public void ShowOverlays(bool visible)
        {
            foreach (var overlay in _overlayContainer.Items) overlay.Visible = visible;
        }

        

        //========= IterateRegularDocuments

        public void IterateRegularDocuments<T>(Action<DocumentIterationContext, T> callback) where T : class, IDocument
        {
            this.IterateRegularDocuments(new DocumentIterationContext(), callback);
        }

        /// <summary>
        /// Visits at most one document: the bed, unwrapped from its decorator. There is no callback
        /// when there is no bed or the document is not a T. The context's DocumentWithLocation is
        /// cleared and refilled on each call, so it describes only the latest document.
        /// </summary>
        public void IterateRegularDocuments<T>(DocumentIterationContext context, Action<DocumentIterationContext, T> callback) where T : class, IDocument
        {
            var docDecorated = Bed;
            if (docDecorated == null) return;

            var decorator = docDecorated as IDocumentDecorator;
            var doc = (decorator != null ? (decorator.Document) : docDecorated) as T;
            if (doc == null) return;

            var dod = context.DocumentWithLocation;
            dod.Clear();
            dod.Decorator = decorator;
            dod.Document = doc;
            callback(context, doc);
        }

        #endregion

        /// ===========================================================================================
        #region Ui commands

        ICommand _uiCloseCommand;

        /// <summary>
        /// Created on first use through the virtual factory. The default command can always execute
        /// and calls TryClose.
        /// </summary>
        public ICommand UiCloseCommand => _uiCloseCommand ??= CreateUiCloseCommand();

        protected virtual ICommand CreateUiCloseCommand()
        {
            return new RelayCommand(p => TryClose(), p => true);
        }

        #endregion

        /// ===========================================================================================
        #region Conductor

        public void ValidateFocus()
        {
            ModalScreen?.ValidateFocus(true);
        }

        /// <summary>
        /// Runs activation again from the top: the workspace, its current bed, the overlay
        /// container and each overlay, which is also forced visible.
        /// </summary>
        public void ForceActivateContent()
        {
            this.Activate();
            if (ActiveItem != null)
            {
                ActivateItem(ActiveItem);
            }
            
            _overlayContainer.Activate();
            Overlays.ForEach(o =>
            {
                o.Visible = true;
                o.Activate();
            });
        }

        #endregion

        /// ===========================================================================================
        #region NAVIGATION

        void TurnOffHistory()
        {
            // Disables history permanently, dropping every snapshot and any navigation in
            // progress; nothing in this class sets _isHistoryDisabled back to false.
            _isHistoryDisabled = true;
            _historyItems.Clear();
            _historyCurrentItemIndex = -1;
            _currentTask = null;
        }

        /// <summary>
        /// Snapshots the outgoing content before a bed change. Nothing is recorded while history is
        /// off, or for a start page when the StartPageToHistory feature is on.
        /// </summary>
        void AddToHistory()
        {
            if (_isHistoryDisabled) return;

            if (JoFeature.StartPageToHistory.IsEnabled)
            {
                if (Bed is IStartPageDocument) return;
            }

            string contentXml;
            string displayName;
            try
            {
                lock (_historyItems)
                {
                    // A new bed that arrives while a snapshot is shown and no navigation runs
                    // branches the history: the newer entries in front of the shown one are
                    // dropped. E.g. with index 2, items 0 and 1 are removed and the shown snapshot
                    // moves to 0. While navigating, _currentTask is set and nothing is trimmed.
                    if (_currentTask == null && _historyCurrentItemIndex > 0)
                        _historyItems.RemoveRange(0, _historyCurrentItemIndex);

                    // When the outgoing content is itself a shown snapshot, it is already in the
                    // list, so no new snapshot is taken. The finally block still resets the index
                    // to -1, because the incoming bed is live content until navigation sets the
                    // index again.
                    if (_historyCurrentItemIndex != -1) return;
                }

                contentXml = SerializeToString("workspace");
                displayName = DisplayName;
            }
            finally
            {
                lock (_historyItems)
                {
                    _historyCurrentItemIndex = -1;
                }
            }

            // Content that serializes to an empty string is not recorded.
            if (string.IsNullOrEmpty(contentXml)) return;

            var item = new HistoryItem
            {
                DisplayName = displayName,
                XmlContent = contentXml
            };

            lock (_historyItems)
            {
                // Ten entries at most: the oldest entry, at the end, is dropped before the new one
                // is inserted at index 0.
                if (_historyItems.Count == 10) _historyItems.RemoveAt(_historyItems.Count - 1);
                _historyItems.Insert(0, item);
            }

        }

        public async Task GoDirection(bool forward)
        {
            if (forward) await GoForward();
            else await GoBack();
        }

        public bool CanGoDirection(bool forward)
        {
            if (forward) return CanGoForward();
            else return CanGoBack();
        }

        public ICommand GoCommand { get; }

        /// <summary>
        /// Back moves to a higher, older index and forward to a lower, newer one; GoToHistoryItem
        /// ignores targets that are out of range.
        /// </summary>
        public async Task GoBack()
        {
            await GoToHistoryItem(_historyCurrentItemIndex + 1);
        }

        public async Task GoForward()
        {
            await GoToHistoryItem(_historyCurrentItemIndex - 1);
        }

        /// <summary>
        /// Going back needs an entry older than the current one and no visible modal screen. E.g.
        /// with index -1 and three entries, index 0 is the target.
        /// </summary>
        public bool CanGoBack()
        {
            if (_historyCurrentItemIndex + 1 < _historyItems.Count)
            {
                return !(ModalScreen?.Visible ?? false);
            }

            return false;
        }
        /// <summary>
        /// Going forward needs the current index to be above 0, meaning a snapshot is shown and a
        /// newer entry exists; live content at -1 has nowhere forward to go.
        /// </summary>
        public bool CanGoForward()
        {
            if (_historyCurrentItemIndex > 0 && _historyCurrentItemIndex - 1 < _historyItems.Count)
            {
                return !(ModalScreen?.Visible ?? false);
            }

            return false;
        }

        /// <summary>
        /// Under the lock, any earlier navigation is marked cancelled and replaced by a new
        /// TaskContext. Only the navigation whose context is not cancelled when it finishes sets
        /// the current index.
        /// </summary>
        public async Task GoToHistoryItem(int itemIndex)
        {
            if (!UiUtil.UiDispatcher.CheckAccess())  //сделал, потому что все эти задачи ForceListUpdate должны работать только в ui-потоке
                throw new BelbenoException("not UI-thread");

            HistoryItem item;
            lock (_historyItems)
            {
                if (itemIndex >= _historyItems.Count || itemIndex < 0) return;
                item = _historyItems[itemIndex];

                _currentTask?.Cancel();

                _currentTask = new TaskContext();
            }

            var localTask = _currentTask;

            try
            {
                // If design mode was on, leaving it here runs the usual save-or-reload step before
                // the snapshot is loaded.
                IsDesignMode = false;

                // The snapshot is rebuilt on the UI thread. The current index is updated only if
                // the rebuild succeeded and this navigation was not cancelled meanwhile.
                var success = ShowHistoryItem(item);
                if (success && !localTask.IsCanceled)
                {
                    lock (_historyItems)
                    {
                        // IndexOf is needed because showing the item can insert a snapshot of the
                        // outgoing live content at index 0, which shifts the target. E.g. going
                        // back from -1 to entry 0 of [A, B] gives [L, A, B] and ends at index 1.
                        _historyCurrentItemIndex = _historyItems.IndexOf(item);
                    }
                }
            }
            finally
            {
                //откуда-то нам приходит сюда поздняя отмена, когда действие фактически завершилось
                localTask.Finish();
                // Clearing a finished or cancelled context lets AddToHistory trim newer entries
                // again on the next ordinary bed change. The requery then refreshes whether
                // GoCommand is enabled.
                if (_currentTask?.IsDead == true) _currentTask = null;

                CommandManager.InvalidateRequerySuggested();
            }
        }

        bool _isHistoryDisabled;

        TaskContext _currentTask;

        /// <summary>
        /// Returns false when the root is not named "workspace", the name AddToHistory serializes
        /// with. The loader adapter replays the attributes and elements onto this workspace, which
        /// replaces the bed through DecorateDocumentAndSetBed.
        /// </summary>
        bool ShowHistoryItem(HistoryItem item)
        {
            var element = XDocument.Parse(item.XmlContent, LoadOptions.None).Root;
            if (element == null) return false;

            if (element.Name.LocalName != "workspace") return false;

            var loader = new WorkspaceLoader(this, element);

            var adapter = CreateLoaderAdapter(loader);
            adapter?.Do();
            return true;
        }

        class HistoryItem
        {
            public string DisplayName { get; set; }
            public string XmlContent { get; set; }

            public override string ToString()
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// Marks one navigation; IsDead covers both the finished and the cancelled state. Num is a
        /// running counter that is read only by ToString.
        /// </summary>
        internal class TaskContext
        {
            static int _num;

            public TaskContext()
            {
                Num = _num++;
            }

            public bool IsCanceled { get; private set; }
            public bool IsFinished { get; private set; }
            public bool IsDead => IsFinished || IsCanceled;

            public int Num { get; }

            public override string ToString() => $"{Num} IsCanceled={IsCanceled} IsFinished={IsFinished}";

            public void Cancel()
            {
                IsCanceled = true;
            }

            public void Finish()
            {
                IsFinished = true;
            }
        }

        /// <summary>
        /// Lists older entries with their indexes, nearest first. E.g. with index -1 and entries A,
        /// B, C it returns (A,0), (B,1), (C,2). Returns null when going back is not possible.
        /// </summary>
        public IReadOnlyCollection<WorkspaceTuple> GetBackList()
        {
            if (!CanGoBack()) return null;

            var items = new List<WorkspaceTuple>();
            for (int i = _historyCurrentItemIndex + 1; i < _historyItems.Count; i++)
            {
                items.Add(new WorkspaceTuple(_historyItems[i].DisplayName, i));
            }

            if (items.Count <= 0) return null;
            return items;
        }

        /// <summary>
        /// Lists newer entries from the nearest to the newest: with index 2 it returns item 1 with
        /// index 1, then item 0 with index 0. Returns null when going forward is not possible.
        /// </summary>
        public IReadOnlyCollection<WorkspaceTuple> GetForwardList()
        {
            if (!CanGoForward()) return null;

            var items = new List<WorkspaceTuple>();
            for (int i = _historyCurrentItemIndex - 1; i >= 0; i--)
            {
                items.Add(new WorkspaceTuple(_historyItems[i].DisplayName, i));
            }

            if (items.Count <= 0) return null;
            return items;
        }

        #endregion

        /// <summary>
        /// A closing deactivation also closes the modal screen and the overlay container through
        /// OnDeactivate.
        /// </summary>
        public void Close()
        {
            this.Deactivate(true);
        }

        /// <summary>
        /// The modal screen is the only service exposed.
        /// </summary>
        public IEnumerable GetServices()
        {
            yield return ModalScreen;
        }

        /// ===========================================================================================
        /// ===========================================================================================
        #region Bed command, internal commands, intent resolving service
        
        bool CanApplyCustomOverlays()
        {
            //виджеты, встроенные в страницу - не используем
            if (Bed is IHaveWidgetsScreen) return false;

            // Per-type overlays apply only when the bed has a non-null factory id whose factory
            // defines overlays; widgets-screen beds are already excluded above.
            var classId = Bed?.FactoryId;
            if (VarKey.IsNull(classId)) return false;

            var factory = Infr.RegularDocFactoryService.FindFactory(classId);
            return factory?.OverlaysDef != null;
        }

        void ApplyCustomOverlays()
        {
            //виджеты, встроенные в страницу - не используем
            if (Bed is IHaveWidgetsScreen) return;

            // A null result keeps the current overlays; ReloadOverlays, by contrast, would empty
            // them.
            var overlays = CreateCustomOverlays();
            if (overlays == null) return;

            ReplaceOverlays(overlays);
        }

        List<IOverlayDocument> CreateCustomOverlays()
        {
            // Returns null for an empty-class bed, or when the document type has no overlay
            // definition. Each created overlay is marked as stored and existing, so right after a
            // rebuild IsNeedOverlaysToSave finds none of them new or relinked.
            if (Bed?.IsEmptyClass ?? false) return null;

            var overlays = Infr.CreateOverlaysForDocType(Bed?.FactoryId, out int _);   //виджетов не создано, если нет настроек - значит нет виджетов у этого документа
            if (overlays == null) return null;

            foreach (var overlay in overlays)
            {
                overlay.LinkType = WidgetLinkType.ToScreenPointForAllDocuments;
                overlay.MarkAsExists();
            }

            return overlays;
        }

        bool CanSaveCustomOverlays()
        {
            //виджеты, встроенные в страницу - не используем
            if (Bed is IHaveWidgetsScreen) return false;

            var classId = Bed?.FactoryId;
            if (VarKey.IsNull(classId)) return false;

            // Saving needs only a known factory; unlike applying, it does not require an existing
            // overlay definition.
            return Infr.RegularDocFactoryService.FindFactory(classId) != null;
        }

        void SaveCustomOverlays()
        {
            //виджеты, встроенные в страницу - не используем
            if (Bed is IHaveWidgetsScreen) return;

            SaveOverlaysForDocType();
        }


        void SaveOverlaysForDocType()
        {
            // Keyed by the bed's FactoryId, which is null when there is no bed.
            Infr.SaveOverlaysForDocType(Bed?.FactoryId, Overlays);
        }

        #endregion
        /// ===========================================================================================
        #region SERIALIZATION

        public void SerializeToFile(string filePath)
        {
            using (var ser = new Serializer(this))
            {
                ser.SerializeToXmlFile(filePath);
            }
        }

        /// <summary>
        /// The caller chooses the root element name. History uses "workspace", which
        /// ShowHistoryItem checks when reading the snapshot back.
        /// </summary>
        public string SerializeToString(string rootElementName, XmlWriterSettings writerSettings = null)
        {
            var sb = new System.Text.StringBuilder();
            using (var ser = new Serializer(this))
            {
                ser.SerializeToString(sb, rootElementName, writerSettings);
            }

            return sb.ToString();
        }

        public void SerializeToString(System.Text.StringBuilder sb, string rootElementName, XmlWriterSettings writerSettings = null)
        {
            using (var ser = new Serializer(this))
            {
                ser.SerializeToString(sb, rootElementName, writerSettings);
            }
        }

        public void SerializeToXmlWriter(XmlWriter xmlWriter, string rootElementName)
        {
            using (var ser = new Serializer(this))
            {
                ser.SerializeToXmlWriter(xmlWriter, rootElementName);
            }
        }

        /// <summary>
        /// Adds canvas-specific parts to the base workspace XML. IsSerializable requires a bed that
        /// reports itself as serializable.
        /// </summary>
        internal class Serializer : WorkspaceSerializerBase
        {
            public Serializer(CanvasWs workspace) : base(workspace)
            {
                Workspace = workspace;
            }

            protected readonly CanvasWs Workspace;

            protected override bool IsSerializable() => Workspace.Bed != null && Workspace.Bed.IsSerializable;
            
            protected override void WriteRootAttributes()
            {
                base.WriteRootAttributes();

                // The id is written in D format, hyphenated without braces, which Guid.Parse in
                // LoaderAdapter reads back.
                if (Workspace.IsGlobalDocument)
                    Writer.WriteAttributeString("GlobalDocId", $"{Workspace.GlobalDocId:D}");
            }
            
            protected override void WriteTopElements()
            {
                base.WriteTopElements();
                // Writes the wanted index, possibly -1. Loading restores it through the setter,
                // which does not reload resources by itself.
                Writer.WriteElementString("ContextResourcesIndex", $"{Workspace.ContextResourcesIndex}");
            }

            protected override void WriteOtherElements()
            {
                // The bed goes first, and the loader must see it first, because setting the bed
                // with ChangeOverlays.Custom replaces the whole overlay collection.
                if (Workspace.Bed != null)
                {
                    Writer.WriteStartElement("bed");
                    Workspace.Bed.Serialize(Writer, DocumentRole.Regular);
                    Writer.WriteEndElement();
                }

                if (Workspace.Overlays.Count > 0)
                {
                    // Only temporary overlays are written; stored ones are rebuilt from the
                    // per-type definition when LoadBed sets the bed.
                    var overlays = Workspace.Overlays.Where(it => it.LinkType == WidgetLinkType.ToScreenPointTemporary).ToArray();
                    if (overlays.Length > 0)
                    {
                        Writer.WriteStartElement("widgets");
                        foreach (var overlay in overlays)
                        {
                            Writer.WriteStartElement("widget");
                            overlay.Serialize(Writer);
                            Writer.WriteEndElement();
                        }
                        Writer.WriteEndElement();
                    }
                }
            }
        }

        public WorkspaceLoader.AdapterBase CreateLoaderAdapter(WorkspaceLoader loader)
        {
            return new LoaderAdapter(loader);
        }

        /// <summary>
        /// Applies a saved workspace element to the workspace the loader was built for; the cast
        /// requires that workspace to be a CanvasWs.
        /// </summary>
        internal class LoaderAdapter : WorkspaceLoader.AdapterBase
        {
            public LoaderAdapter(WorkspaceLoader loader) : base(loader)
            {
                Workspace = (CanvasWs)loader.Workspace;
            }

            protected readonly CanvasWs Workspace;

            public override void Do()
            {
                base.Do();
            }

            public override void ProceedTopAttribute(XAttribute attribute)
            {
                switch (attribute.Name.LocalName)
                {
                    case "GlobalDocId":
                        // Guid.Parse throws on a malformed value. Setting the id also disables
                        // history and locks the bed.
                        Workspace.GlobalDocId = Guid.Parse(attribute.Value);
                        return;

                    default:
                        break;
                }
            }

            public override void ProceedTopElement(XElement element)
            {
                switch (element.Name.LocalName)
                {
                    case "bed":
                        LoadBed(element);
                        break;

                    case "widgets":
                        //отсюда после перезагрузки подтягиваются виджеты в рабочую область
                        element.Elements("widget").ForEach(LoadOverlay);
                        break;

                    case "ContextResourcesIndex":
                        // Text that cannot be parsed falls back to -1, meaning no resources.
                        Workspace.ContextResourcesIndex = ConvertUtils.ParseInt(element.Value, -1);
                        break;

                    default:
                        break;
                }
            }

            private void LoadBed(XElement bedElement)
            {
                if (bedElement == null) return;

                var doc = (IDocument)DocumentLoader.BuildDocumentFromXElement(bedElement, DocumentRole.Regular);

                // The content is locked here only if the GlobalDocId root attribute has already
                // been applied.
                if (!Workspace.GlobalDocId.Equals(Guid.Empty)) doc.LockContent();

                Workspace.DecorateDocumentAndSetBed(doc, ChangeOverlays.Custom);
            }


            /// <summary>
            /// Загрузка виджетов
            /// </summary>
            private void LoadOverlay(XElement overlayElement)
            {
                if (overlayElement == null) return;

                // Elements that do not build an overlay document are skipped. Built overlays are
                // added as temporary, so they are written again on the next serialization and are
                // never saved per type.
                var doc = DocumentLoader.BuildDocumentFromXElement(overlayElement, DocumentRole.Overlay) as IOverlayDocument;
                if (doc == null) return;

                Workspace.AddOverlay(doc, WidgetLinkType.ToScreenPointTemporary);
            }
        }

        private readonly ICommand _goToHistoryItemCommand;

        internal void HistoryContextMenu_OnOpening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Handled stays true when there is nothing to list and is cleared only after the items
            // are set. A button tagged "forward" lists newer entries; anything else lists older
            // ones. Each item carries its history index as the parameter for GoToHistoryItem.
            e.Handled = true;

            if (!(sender is Telerik.Windows.Controls.RadContextMenu contextMenu)) return;
            var button = contextMenu.GetClickedElement<Telerik.Windows.Controls.RadButton>();
            var type = button?.Tag?.ToString();

            var items = type == "forward" ? GetForwardList() : GetBackList();
            if (items == null || items.Count == 0) return;

            var menuItems = items.Select(it => new CommandItem
            {
                DisplayName = it.Item1,
                CommandParameter = it.Item2,
                Command = _goToHistoryItemCommand
            }).ToArray();

            contextMenu.ItemsSource = menuItems;

            e.Handled = false;
        }

        /// <summary>
        /// Returns null without a holder. The move commands depend on where the holder sits: tabs
        /// offer a new window and, when the split feature is on, the split panel; windows and split
        /// offer a return to tabs.
        /// </summary>
        internal IList<ItemBase> GetPageMenuItems()
        {
            var holder = TryGetWorkspaceHolder();
            if (holder == null) return null;

            var ws = this;
            var ret = new List<ItemBase>();
            
            var shell = Infr.Shell;
            if (holder.OwnerType == WorkspaceOwnerType.ShellTabs)
            {
                ret.Add(new CommandItem { DisplayName = "Переместить в новое окно", BelbenoGlyph = 'X', Command = new RelayCommand(p => shell.ToggleWorkspaceHolder(holder)) });

                if (Feature.SplitLayout.IsEnabled)
                {
                    ret.Add(new CommandItem { DisplayName = "Переместить в сплит-панель", Glyph = '\xE02A', Command = new RelayCommand(p => shell.MoveWorkspaceHolder(holder, WorkspaceOwnerType.ShellSplit), p => shell.CanMoveWorkspaceHolder(holder, WorkspaceOwnerType.ShellSplit)) });
                }

            }
            else if (holder.OwnerType == WorkspaceOwnerType.ShellWindows)
            {
                ret.Add(new CommandItem { DisplayName = "Вернуть во вкладки", BelbenoGlyph = 'Y', Command = new RelayCommand(p => shell.ToggleWorkspaceHolder(holder)) });
            }
            else if (holder.OwnerType == WorkspaceOwnerType.ShellSplit)
            {
                ret.Add(new CommandItem { DisplayName = "Вернуть во вкладки", BelbenoGlyph = 'Y', Command = new RelayCommand(p => shell.MoveWorkspaceHolder(holder, WorkspaceOwnerType.ShellTabs)) });
            }

            if (ws.CanRelevantDesignMode)
            {
                var toggleDesignMode = new CheckableItem(ws.IsRelevantDesignMode, null)
                {
                    DisplayName = "Режим редактирования виджетов",
                    CoerceInputHook = (bool isChecked) =>
                    {
                        // The hook returns the state actually reached after setting it, so the
                        // check mark follows the real design state rather than the click.
                        ws.IsRelevantDesignMode = isChecked;
                        return ws.IsRelevantDesignMode;
                    }
                };

                ret.Add(toggleDesignMode);
            }

            // Tools contributed by the bed follow a separator; an empty or missing list adds
            // nothing.
            var tools = ws.Bed?.CollectToolMenu();
            if (tools != null && tools.Count > 0)
            {
                ret.Add(new SeparatorItem());
                ret.AddRange(tools);
            }

            return ret;
        }

        #endregion
    }
}
