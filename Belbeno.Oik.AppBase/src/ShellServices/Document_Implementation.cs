/*
 * Locates the document's containers and services by walking the Caliburn parent chain, and keeps
 * display name, size and alignment properties with change notification. A DocId change goes
 * through a preview check, suspends polling, asks CanChangeDocIdAsync, loads content, and then
 * assigns DocId. That assignment raises DocIdChanged for WaitDocId before polling is asked to
 * restart. Main-command execution, customization, hot keys and the context menu follow a pattern
 * of virtual hooks with empty or pass-through defaults. Awaitable helpers turn the view-loaded,
 * activated and DocId events into tasks.
 */
using Caliburn.Micro;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using AppBaseNs.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Serilog.Events;
using Tin.Core.Commands;
using Tin.Core;
using AppBaseNs.DataPresentation;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.DataServices;

namespace AppBaseNs.ShellServices
{
    public abstract partial class Document
    {
        #region Misc

        public virtual bool IsEmptyClass 
        { 
            get { return false; }
        }

        #endregion Misc
        
        #region Container

        /// <summary>
        /// True when the document has no Caliburn parent, meaning no conductor hosts it.
        /// </summary>
        public bool IsLoose()
        {
            return Parent == null;
        }

        public object Owner { get; set; }

        public DocumentOwnerType OwnerType { get; set; }

        public bool IsOverview => OwnerType == DocumentOwnerType.OverviewContainer;

        public DocumentOwnerType GetEffectiveOwnerType()
        {
            // Side effect: a document with no parent gets OwnerType reset to None before it is
            // returned, so an owner type left over from an earlier host is discarded.
            if (Parent == null && OwnerType != DocumentOwnerType.None)
                OwnerType = DocumentOwnerType.None;

            return OwnerType;
        }

        public void GetParents(out IWorkspace workspace)
        {
            workspace = null;

            // Walks up through parents that implement IChild and returns the first IWorkspace. The
            // walk stops at the first parent that is not an IChild, leaving workspace null.
            for (var child = Parent as IChild; workspace == null && child != null; child = child.Parent as IChild)
                workspace = child as IWorkspace;
        }

        public IWorkspaceHolder TryGetWorkspaceHolder()
        {
            // The search starts at Parent, so this document itself is never the result.
            return ModelUtility.FindAncestor<IWorkspaceHolder>(Parent);
        }

        public IWorkspace TryGetWorkspace()
        {
            return ModelUtility.FindAncestor<IWorkspace>(Parent);
        }

        public T TryGetWorkspace<T>() where T : class, IWorkspace
        {
            return TryGetWorkspace() as T;
        }

        public ICanvasWorkspace TryGetCanvasWorkspace()
        {
            return TryGetWorkspace() as ICanvasWorkspace;
        }

        public IDialogService GetRelevantDialogService(DialogPlace preferredPlace)
        {
            return CoreUtils.GetRelevantDialogService(this, preferredPlace);
        }

        public IModalService GetModalService(DialogPlace preferredPlace)
        {
            return CoreUtils.GetModalService(this, preferredPlace);
        }

        public IModalService GetRelevantModalService()
        {
            return GetModalService(DialogPlace.WorkspaceModal);
        }

        public IWorkspaceModalService TryGetWorkspaceModalService()
        {
            return GetModalService(DialogPlace.WorkspaceModal) as IWorkspaceModalService;
        }

        public IGlobalModalService GetGlobalModalService()
        {
            // Window-level modal service from Infrastructure, the same wherever the document is
            // hosted; the close prompts use it.
            return Infrastructure.WindowModalService;
        }

        public ISidePanelManager GetNearestSidePanelManager()
        {
            // A side-panel manager that is the direct parent wins. Otherwise the manager of the
            // nearest IHaveSidePanelManager ancestor is used, and the result is null when that
            // search finds nothing.
            if (Parent is ISidePanelManager sidePanelManager)
                return sidePanelManager;

            return ModelUtility.FindAncestor<IHaveSidePanelManager>(Parent)?.SidePanelManager;
        }

        public void HideMeInSidePanel()
        {
            // Acts only when the direct parent is a side-panel or popup manager; under any other
            // host nothing happens.
            switch (Parent)
            {
                case ISidePanelManager panelManager:
                    panelManager.HidePanel();
                    return;

                case IPopupManager hostingPanel:
                    hostingPanel.HidePanel();
                    return;
            }
        }

        #endregion Container

        #region Resources

        public virtual int ParentContextResourcesIndex
        {
            get { return _parentContextResourcesIndex; }
            set { SetParentContextResources(value, toLoadResources: false); }
        }

        public void SetParentContextResources(int index, bool toLoadResources)
        {
            // Negative indexes collapse to -1, meaning none, and others are normalized by the
            // resource manager. If the normalized index equals the current one, the method returns
            // before loading even when toLoadResources is true, so no event is raised.
            index = index >= 0
                ? _contextResourceManager.GetValidIndex(index)
                : -1;

            if (index == _parentContextResourcesIndex) return;

            _parentContextResourcesIndex = index;

            if (!toLoadResources) return;

            EnsureParentContextResources();
        }

        public void EnsureParentContextResources()
        {
            // Also called from OnViewLoaded, so an index selected before the view existed is
            // applied when it loads.
            if (_parentContextResourcesIndex < 0) return;

            EnsureParentContextResourcesEvent.Raise(_parentContextResourcesIndex, null);
        }

        #endregion

        #region View

        event EventHandler ViewLoaded;

        private bool _isViewLoaded;

        public bool IsViewLoaded => _isViewLoaded;

        /// <summary>
        /// Runs the handler now and returns true if the view is already loaded. Otherwise it
        /// subscribes a one-shot wrapper that removes itself before calling the handler, and
        /// returns false. A null handler returns false with no subscription.
        /// </summary>
        public bool ExecuteAfterViewLoad(EventHandler handler)
        {
            if (handler == null) return false;

            if (_isViewLoaded)
            {
                handler(this, EventArgs.Empty);
                return true;
            }

            EventHandler t = null;
            t = (s, e) =>
            {
                ViewLoaded -= t;  // Временный обработчик
                handler(s, e);
            };

            ViewLoaded += t;

            return false;
        }

        public Task WaitViewLoadedAsync()
        {
            // Completes at once when the view is loaded. Otherwise a self-removing ViewLoaded
            // handler completes it, unsubscribing first so SetResult is reached only once.
            var taskSource = new TaskCompletionSource<object>();
            if (_isViewLoaded)
            {
                taskSource.SetResult(null);
            }
            else
            {
                EventHandler t = null;
                t = (s, e) =>
                {
                    ViewLoaded -= t;  // Временный обработчик
                    taskSource.SetResult(null);
                };
                ViewLoaded += t;
            }
            return taskSource.Task;
        }

        /// <summary>
        /// Same one-shot pattern keyed on the Caliburn Activated event; the handler returns a
        /// completed task because the event is asynchronous.
        /// </summary>
        public Task WaitIsActiveAsync()
        {
            var taskSource = new TaskCompletionSource<object>();
            if (IsActive)
            {
                taskSource.SetResult(null);
            }
            else
            {
                AsyncEventHandler<ActivationEventArgs> t = null;
                t = (s, e) =>
                {
                    Activated -= t;  // Временный обработчик
                    taskSource.SetResult(null);
                    return Task.CompletedTask;
                };
                Activated += t;
            }
            return taskSource.Task;
        }

        /// <summary>
        /// Unlike the other waits, the handler stays subscribed through DocId changes that leave it
        /// null and completes only when HasDocId becomes true.
        /// </summary>
        public Task WaitDocId()
        {
            var taskSource = new TaskCompletionSource<object>();
            if (HasDocId())
            {
                taskSource.SetResult(null);
            }
            else
            {
                EventHandler t = null;
                t = (s, e) =>
                {
                    if (HasDocId())
                    {
                        DocIdChanged -= t;
                        taskSource.SetResult(null);
                    }
                };
                DocIdChanged += t;
            }
            return taskSource.Task;
        }


        
        public override void TryClose(bool? dialogResult = default)
        {
            // Ignored while disposing, so closes triggered during the closing deactivation do not
            // recurse. A ContinueTryClose veto stops the close. A hosting dialog proxy may then
            // take it over and receives false for a null dialogResult.
            if (InDisposing)
                return;

            if (!ContinueTryClose(dialogResult))
                return;

            var host = Parent as IDialogProxyInternal;
            if (host != null && host.OverrideDocumentTryClose(dialogResult ?? false))
                return;
            
            base.TryClose(dialogResult);
        }

        protected virtual bool ContinueTryClose(bool? dialogResult)
        {
            return true;
        }

        public bool DialogResult
        {
            get;
            private set;
        }

        /// <summary>
        /// DialogResult is writable only through this explicit interface member, so hosts set it
        /// via IDocumentInternal.
        /// </summary>
        bool IDocumentInternal.DialogResult
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        public virtual DialogOptions GetDialogOptions()
        {
            return DialogOptions.Default;
        }

        public virtual ResizeMode ResizeMode => ResizeMode.CanResize;
        
        public virtual void ApplyNormalDialogSize()
        {
        }

        public virtual void AfterApplyNormalDialogSize()
        {
        }

        public void SetDefaultOverviewSize()
        {
            Width = CoreVars.OverviewDefaultWidth;
            Height = CoreVars.OverviewDefaultHeight;
        }

        public virtual bool OverviewIsHitTestVisible => true;
        public virtual bool IsSystemDocument => false;

        public virtual void OnTestShowDialogBefore()
        {
        }

        public virtual void OnTestShowDialogAfter()
        {
        }



        #endregion

        #region Frame Header

        public Uri IconUri { get; set; }

        #endregion Frame Header
        #region IDocId

        public VarKey FactoryId { get; set; }

        public virtual DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.None;

        public virtual KeyInputMethod DocIdInputMethod => KeyInputMethod.None;

        private VarKey _docId = null;

        public VarKey DocId
        {
            get { return _docId; }
            set
            {
                // Values equal per VarKey.Equals are ignored. Then the order is fixed:
                // OnDocIdChanged sees the old and new ids first, DocIdChanged then completes
                // WaitDocId waiters, and the property notification goes out last.
                if (VarKey.Equals(value, _docId))
                    return;

                var oldDocId = _docId;
                _docId = value;
                OnDocIdChanged(oldDocId, _docId);
                DocIdChanged?.Invoke(this, EventArgs.Empty);
                NotifyOfPropertyChange(nameof(DocId));
            }
        }

        /// <summary>
        /// Starts with an empty handler so it is never null when invoked.
        /// </summary>
        private event EventHandler DocIdChanged = (a, b) => { };

        protected virtual void OnDocIdChanged(VarKey oldId, VarKey newId)
        {
        }

        #endregion IDocId

        #region IDocument

        public string DocGroup { get; set; }

        public virtual string GetToolCollectionKey()
        {
            return DocGroup;
        }

        /// <summary>
        /// Reading returns GetShortDisplayName and writing sets the base name, so overriding
        /// GetShortDisplayName changes what DisplayName shows while the setter is unaffected.
        /// </summary>
        public override string DisplayName
        {
            get { return GetShortDisplayName(); }
            set { SetDisplayBaseName(value, notify: true); }
        }

        private string _displayBaseName;

        public string DisplayBaseName
        {
            get { return _displayBaseName; }
            set { SetDisplayBaseName(value, notify: true); }
        }

        protected virtual void SetDisplayBaseName(string value, bool notify)
        {
            // The same value is ignored. With notify, all three name properties are announced
            // because each reads the base name.
            if (value == _displayBaseName) return;

            _displayBaseName = value;

            if (!notify) return;

            NotifyOfPropertyChange(() => DisplayName);
            NotifyOfPropertyChange(() => ShortDisplayName);
            NotifyOfPropertyChange(() => FullDisplayName);
        }

        public string ShortDisplayName => GetShortDisplayName();

        protected virtual string GetShortDisplayName()
        {
            // Falls back to the text of FactoryId when no base name is set, and is null when both
            // are null. Example: base name null and FactoryId set shows the FactoryId string.
            return _displayBaseName ?? FactoryId?.ToString();
        }

        public string FullDisplayName => GetFullDisplayName();

        public virtual string GetFullDisplayName
            () => GetShortDisplayName();

        public virtual void NotifyOfDisplayPropertiesChange()
        {
            NotifyOfPropertyChange(() => DisplayName);
            NotifyOfPropertyChange(() => ShortDisplayName);
            NotifyOfPropertyChange(() => FullDisplayName);
        }

        private string _description;

        public string Description
        {
            get { return _description; }

            set
            {
                if (value == _description)
                    return;

                _description = value;

                // ReSharper disable ExplicitCallerInfoArgument
                NotifyOfPropertyChange(() => Description);
                // ReSharper restore ExplicitCallerInfoArgument
            }
        }

        public bool HasDocId()
        {
            return !VarKey.IsNull(DocId);
        }

        #endregion IDocument

        #region ViewLocatorAssistent

        public virtual string ViewContext { get; set; }

        public Type ViewType { get; set; }

        bool IViewLocatorAssistant.Enabled => UseViewLocatorAssistant;
        Type IViewLocatorAssistant.ViewType => ViewType;
        object IViewLocatorAssistant.ViewContext => ViewContext;

        public bool UseViewLocatorAssistant { get; set; }

        /// <summary>
        /// Setting a view type also enables the assistant, which view location reads through
        /// IViewLocatorAssistant.Enabled.
        /// </summary>
        protected void OverrideViewType(Type viewType)
        {
            ViewType = viewType;
            UseViewLocatorAssistant = true;
        }

        #endregion ViewLocatorAssistent

        #region ImplementationOnly

        public object Tag { get; set; }

        private bool _visible = true;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible.Equals(value))
                    return;

                _visible = value;
                NotifyOfPropertyChange(nameof(Visible));
            }
        }

        /// <summary>
        /// Setting Size updates each dimension separately and raises Size once, only when at least
        /// one dimension changed. The comparison uses double.Equals, so NaN counts as equal to NaN
        /// and a NaN-to-NaN assignment raises nothing.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(_width, _height);
            }

            set
            {
                var changed = false;

                if (!_width.Equals(value.Width))
                {
                    changed = true;
                    _width = value.Width;
                    NotifyOfPropertyChange(() => Width);
                }

                if (!_height.Equals(value.Height))
                {
                    changed = true;
                    _height = value.Height;
                    NotifyOfPropertyChange(() => Height);
                }

                if (changed)
                    NotifyOfPropertyChange(() => Size);
            }
        }


        /// <summary>
        /// NaN means no explicit size; SetDefaultSize and SetAutoSize both return the fields to it.
        /// </summary>
        private double _width = double.NaN;

        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width.Equals(value))
                    return;

                _width = value;
                NotifyOfPropertyChange(() => Width);
                NotifyOfPropertyChange(() => Size);
            }
        }

        private double _height = double.NaN;

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height.Equals(value))
                    return;

                _height = value;
                NotifyOfPropertyChange(() => Height);
                NotifyOfPropertyChange(() => Size);
            }
        }

        public virtual void SetDefaultSize(bool notify)
        {
            // The fields are written directly, so with notify false nothing is announced; the
            // constructor path passes false.
            _width = double.NaN;
            _height = double.NaN;

            if (!notify)
                return;

            NotifyOfPropertyChange(() => Width);
            NotifyOfPropertyChange(() => Height);
            NotifyOfPropertyChange(() => Size);
        }

        public void SetAutoSize(bool notify)
        {
            _width = double.NaN;
            _height = double.NaN;

            if (!notify)
                return;

            NotifyOfPropertyChange(() => Width);
            NotifyOfPropertyChange(() => Height);
            NotifyOfPropertyChange(() => Size);
        }

        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set
            {
                if (_horizontalAlignment.Equals(value))
                    return;

                _horizontalAlignment = value;
                NotifyOfPropertyChange(() => HorizontalAlignment);
            }
        }

        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set
            {
                if (_verticalAlignment.Equals(value))
                    return;

                _verticalAlignment = value;
                NotifyOfPropertyChange(() => VerticalAlignment);
            }
        }

        #endregion ImplementationOnly
        #region IDocumentBase

        /// <summary>
        /// Customization is off by default; the two flags below matter only when this is overridden
        /// to true.
        /// </summary>
        public virtual bool UseCustomization
        {
            get { return false; }
        }

        public virtual bool CustomizationImplementationIsSync
        {
            get { return true; }
        }

        public virtual bool CustomizationInCurrentThread
        {
            get { return false; }
        }

        public virtual void OnLoadHook1()
        {
        }

        public Task CustomizeAsync(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
        {
            // Skips when customization is off, or during loading unless point includes the Loader
            // flag. Example: inLoading true with a point lacking Loader returns a completed task
            // without calling any hook.
            if (!UseCustomization)
                return TaskUtility.Completed;

            if (inLoading
                && (point & DocumentCustomizationPoint.Loader) == 0)
                return TaskUtility.Completed;

            // A synchronous implementation runs inline when CustomizationInCurrentThread is true
            // and on the thread pool through Task.Run otherwise; an asynchronous one is returned
            // as is.
            if (CustomizationImplementationIsSync)
            {
                if (CustomizationInCurrentThread)
                {
                    CustomizeImpl(inLoading, point, docId, documentContext);
                    return TaskUtility.Completed;
                }
                return Task.Run(() => { CustomizeImpl(inLoading, point, docId, documentContext); });
            }

            return CustomizeImplAsync(inLoading, point, docId, documentContext);
        }

        public void Customize(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
        {
            // Same gating as CustomizeAsync, but it always runs on the caller's thread and blocks
            // on Wait when the implementation is asynchronous.
            if (!UseCustomization)
                return;

            if (inLoading
                && (point & DocumentCustomizationPoint.Loader) == 0)
                return;

            if (CustomizationImplementationIsSync)
            {
                CustomizeImpl(inLoading, point, docId, documentContext);
                return;
            }
            CustomizeImplAsync(inLoading, point, docId, documentContext).Wait();
        }

        protected virtual void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
        {
        }

        protected virtual Task CustomizeImplAsync(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
        {
            return TaskUtility.Completed;
        }

        public virtual void ApplyCustomSettings(object settings)
        {
        }

        public async Task<bool> TryChangeDocIdAsync(VarKey newId, object documentContext = null)
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => $"Document[{RuntimeId}].TryChangeDocIdAsync({newId}) beg");

            if (!CanChangeDocIdPreview(newId, documentContext))
                return false;

            // Polling is suspended synchronously before the asynchronous checks, so no poll runs
            // against the old id while new content loads.
            TryChangePollingState(PollingState.Suspended, isSync: true);

            try
            {
                if (!await CanChangeDocIdAsync(newId, documentContext))
                    return false;

                await LoadContentAsync(newId, documentContext);

                // DocId is assigned only after LoadContentAsync completes, so listeners see the
                // new id with its content already loaded.
                DocId = newId;
            }
            catch (Exception e)
            {
                JoLog.Write(LogEventLevel.Warning, $"Document[{RuntimeId}:{DisplayName}] Ошибка загрузки: {e.Message}");

                ShowToastError("Ошибка загрузки: " + e.Message);
                // After logging and a toast, the exception is rethrown so the caller still sees
                // the load failure.
                throw;
            }

            // Posted asynchronously; from the Suspended state this request ends as Resumed.
            TryChangePollingState(PollingState.Started, isSync: false);
            return true;
        }

        protected virtual bool CanChangeDocIdPreview(VarKey newId, object documentContext)
        {
            // The same id is rejected only when CanChangeSameDocId is overridden to return false;
            // by default reloading the current id is allowed.
            if (!CanChangeSameDocId() && VarKey.Equals(newId, _docId))
                return false;

            return true;
        }

        protected virtual bool CanChangeSameDocId()
        {
            return true;
        }

        protected virtual Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            return Task.FromResult(true);
        }

        protected virtual Task LoadContentAsync(VarKey newId, object documentContext)
        {
            return Task.CompletedTask;
        }

        public virtual void RefreshView()
        {
            // Refresh raises a change notification for every property, so all bindings re-read.
            Refresh();
        }

        /// <summary>
        /// Screens that use a DocId with an input method must obtain one before they are shown; a
        /// declined input returns false. On the UI thread the wait keeps the dispatcher running.
        /// </summary>
        public virtual bool EnsureCooked(IGlobalModalService modalService = null)
        {
            // Если фабрика поддерживает док-ид и есть метод ввода, то надо ввести док-ид.

            if ((DocIdUsageFlags & DocIdUsageFlags.Use) != 0
                && DocIdInputMethod != KeyInputMethod.None
                && !HasDocId())
            {
                var setTask = InputAndAcceptDocIdAsync(modalService);
                UiUtil.WaitKeepingUiAlive(setTask);
                if (!setTask.Result)
                    return false;
            }

            return true;
        }

        public async Task<bool> InputAndAcceptDocIdAsync(IGlobalModalService modalService = null)
        {
            // ConfigureAwait(false) lets the continuations run off the UI thread. An id that
            // VarKey.IsNull reports as null means no id was entered, and the method returns false
            // without loading.
            var id = await InputDocIdAsync(modalService).ConfigureAwait(false);
            if (VarKey.IsNull(id))
                return false;

            await TryChangeDocIdAsync(id).ConfigureAwait(false);
            return true;
        }

        protected async Task<VarKey> InputDocIdAsync(IGlobalModalService modalService = null)
        {
            var method = DocIdInputMethod;
            if (method == KeyInputMethod.None)
                return VarKey.Empty;

            return await InputDocIdAsync(method, modalService);
        }

        protected virtual async Task<VarKey> InputDocIdAsync(KeyInputMethod inputMethod, IGlobalModalService modalService = null)
        {
            // Uses the supplied modal service or the window-level one, and passes the current
            // DocId along to the input.
            modalService = modalService ?? GetGlobalModalService();

            return await Infrastructure.InputDocIdAsync(modalService, inputMethod, DocId);
        }

        #endregion IDocumentBase

        #region IExecuteSupplier

        public void MainExecute(object parameter)
        {
            MainExecuteImpl(parameter);
        }

        [DebuggerStepThrough]
        public bool CanMainExecute(object parameter)
        {
            return CanMainExecuteImpl(parameter);
        }

        /// <summary>
        /// MainExecute2 and CanMainExecute2 route to the same implementations as the first pair.
        /// </summary>
        public void MainExecute2(object parameter)
        {
            MainExecuteImpl(parameter);
        }

        [DebuggerStepThrough]
        public bool CanMainExecute2(object parameter)
        {
            return CanMainExecuteImpl(parameter);
        }

        protected virtual int GetMainCommandIndex()
        {
            // Returns 1 while the shell's alternative modifier is on and 0 otherwise; index 2
            // arises only from an override.
            if (Infrastructure.Shell.IsAlternativeModifierOn())
                return 1;

            return 0;
        }

        protected virtual bool CanMainExecuteImpl(object parameter)
        {
            var commandIndex = GetMainCommandIndex();
            return CanMainExecuteCore(commandIndex, parameter);
        }

        protected virtual bool CanMainExecuteCore(int commandIndex, object parameter)
        {
            return true;
        }

        protected virtual void MainExecuteImpl(object parameter)
        {
            var commandIndex = GetMainCommandIndex();

            // The before, core and after hooks run in order with the same index; an exception in
            // the core skips the after hook.
            MainExecuteBefore(commandIndex, parameter);
            MainExecuteCore(commandIndex, parameter);
            MainExecuteAfter(commandIndex, parameter);
        }

        protected virtual void MainExecuteBefore(int commandIndex, object parameter)
        {
        }

        protected virtual void MainExecuteCore(int commandIndex, object parameter)
        {
            // Example: with the modifier held the index is 1, so MainExecuteCoreAlt1 runs, and its
            // default calls MainExecuteCore(parameter); without overrides, every index behaves
            // alike.
            switch (commandIndex)
            {
                case 1:
                    MainExecuteCoreAlt1(parameter);
                    break;

                case 2:
                    MainExecuteCoreAlt2(parameter);
                    break;

                default:
                    MainExecuteCore(parameter);
                    break;
            }
        }

        protected virtual void MainExecuteCore(object parameter)
        {
        }

        protected virtual void MainExecuteCoreAlt1(object parameter)
        {
            MainExecuteCore(parameter);
        }

        protected virtual void MainExecuteCoreAlt2(object parameter)
        {
            MainExecuteCore(parameter);
        }

        protected virtual void MainExecuteAfter(int commandIndex, object parameter)
        {
        }

        #endregion IExecuteSupplier
        #region ContextMenu

        public virtual void CollectContextMenu(CollectorContext context)
        {
            // The copy-link item is offered only when a FactoryId exists. If no data object can be
            // created, the click does nothing and no toast appears.
            if (!VarKey.IsNull(FactoryId))
            {
                context.ContainerItems.Add(new CommandItem
                {
                    DisplayName = "Копировать ссылку на страницу в буфер обмена",
                    BelbenoGlyph = 'Q',
                    Command = new RelayCommand(p =>
                    {
                        var dataObject = AppDataFormats.CreateDataObject4DocCall(FactoryId, DocId);
                        if (dataObject == null)
                            return;

                        Clipboard.SetDataObject(dataObject);
                        ShowToast("Ссылка скопирована в буфер обмена");
                    })
                });
            }
        }

        public virtual IList<ItemBase> CollectToolMenu()
        {
            return null;
        }

        #endregion Misc
        #region Hotkeys

        private IList<HotKeyPresentation> _hotKeys;
        private bool _hotKeysInitialized;

        public IList<HotKeyPresentation> CollectHotKeys()
        {
            return PrepareHotKeys();
        }

        public HotKeyPresentation FindHotKey(Key key, ModifierKeys modifiers)
        {
            var hks = PrepareHotKeys();
            if (hks == null)
                return null;
            // Returns the first matching hot key in collection order, or null when no hot keys
            // exist.
            return hks.FirstOrDefault(
                it => it.IsMatch(key, modifiers));
        }

        protected virtual IList<HotKeyPresentation> CreateHotKeys()
        {
            return null;
        }

        private IList<HotKeyPresentation> PrepareHotKeys()
        {
            if (!_hotKeysInitialized)
            {
                // The flag is set before CreateHotKeys runs, so a null result stays null without a
                // retry until ResetHotKeys.
                _hotKeysInitialized = true;

                var hks = CreateHotKeys();
                if (hks != null)
                {
                    // Duplicates, judged by the presentation's own equality, are dropped while
                    // first-seen order is kept. Example: A, B, A gives A, B.
                    var map = new OrderedDictionary();
                    foreach (var it in hks)
                    {
                        if (!map.Contains(it))
                            map.Add(it, it);
                    }
                    _hotKeys = map.Keys.OfType<HotKeyPresentation>().ToArray();
                }
            }

            return _hotKeys;
        }

        public void ResetHotKeys()
        {
            // Forces CreateHotKeys to run again on the next lookup.
            _hotKeysInitialized = false;
            _hotKeys = null;
        }

        #endregion Hotkeys
        #region Toast

        public void ShowToast(string content)
        {
            Infrastructure.ToastService.Show(this, content, false);
        }

        public void ShowToastError(string content)
        {
            Infrastructure.ToastService.ShowError(this, content, true);
        }

        #endregion Toast
        #region Focus

        public virtual bool TryInitializeFocus()
        {
            return false;
        }

        #endregion Focus

        #region Open document

        /// <summary>
        /// Открыть документ для схемы заданным способом.
        /// </summary>
        /// <param name="location">Куда загружать.</param>
        /// <param name="tmTag">Параметры загрузки ДОКИД</param>
        public async virtual void OpenSchemeInLocation(DocumentOpenLocation location, TmTag tmTag)
        {
            await OpenSchemeInLocation(location, tmTag.TmAddr);
        }

        protected async Task OpenSchemeInLocation(DocumentOpenLocation location, TmAddr tmAddr, IWorkspaceHolder holder = null, IModalService modal = null)
        {
            // ThisTab falls back to this document's holder and Overview to its workspace-modal
            // service when none is passed; an unlisted location does nothing.
            switch (location)
            {
                case DocumentOpenLocation.NewTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.NewTab(), tmAddr);
                    break;
                case DocumentOpenLocation.ThisTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.ThisTab(holder ?? TryGetWorkspaceHolder()), tmAddr);
                    break;
                case DocumentOpenLocation.UniqueTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.UniqueTab(), tmAddr);
                    break;
                case DocumentOpenLocation.Overview:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.Overview(modal ?? GetRelevantModalService()), tmAddr);
                    break;
            }
        }

        protected async Task OpenSchemeInLocation(DocumentOpenLocation location, Guid equipmentId, IWorkspaceHolder holder = null, IModalService modal = null)
        {
            // Same location dispatch as the address overload, keyed by equipment id.
            switch (location)
            {
                case DocumentOpenLocation.NewTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.NewTab(), equipmentId);
                    break;
                case DocumentOpenLocation.ThisTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.ThisTab(holder ?? TryGetWorkspaceHolder()), equipmentId);
                    break;
                case DocumentOpenLocation.UniqueTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.UniqueTab(), equipmentId);
                    break;
                case DocumentOpenLocation.Overview:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.Overview(modal ?? GetRelevantModalService()), equipmentId);
                    break;
            }
        }

        protected async Task<bool> TryOpenDocumentInLocation(DocumentOpenLocation location, Guid docId,
            DocumentType docType = DocumentType.Undefined,
            IWorkspaceHolder holder = null, IModalService modal = null)
        {
            bool ret;
            // Returns the shell's result, or false for an unlisted location without calling the
            // shell.
            switch (location)
            {
                case DocumentOpenLocation.NewTab:
                    ret = await Infrastructure.Shell.TryOpenDocument(DocumentOpenOptions.NewTab(), docId, docType);
                    break;
                case DocumentOpenLocation.ThisTab:
                    ret = await Infrastructure.Shell.TryOpenDocument(DocumentOpenOptions.ThisTab(holder ?? TryGetWorkspaceHolder()), docId, docType);
                    break;
                case DocumentOpenLocation.UniqueTab:
                    ret = await Infrastructure.Shell.TryOpenDocument(DocumentOpenOptions.UniqueTab(), docId, docType);
                    break;
                case DocumentOpenLocation.Overview:
                    ret = await Infrastructure.Shell.TryOpenDocument(DocumentOpenOptions.Overview(modal ?? GetRelevantModalService()), docId, docType);
                    break;
                default:
                    ret = false;
                    break;
            }

            return ret;
        }

        #endregion Open document
    }
}
