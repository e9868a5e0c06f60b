/*
 * Base screen for shell documents built on the Caliburn.Micro screen lifecycle. It tracks
 * modification and close protection, runs the close-confirmation dialogs, drives a polling state
 * machine from activation, view loading and deactivation, and tears itself down once closed.
 * Activation and view loading both request a polling start, but the request only sticks once the
 * screen is active and its view is loaded. A closing deactivation sets InDisposing, stops polling
 * synchronously and then calls FinalDispose. Per-document Serilog loggers carry the type,
 * RuntimeId and display name, and most behaviour is extended through virtual hooks that are empty
 * here.
 */
using Caliburn.Micro;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using AppBaseNs.Interfaces;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tin.Core.Commands;
using Tin.Core;
using AppBaseNs.DataPresentation;
using AppBaseNs.IO;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.DataServices;

namespace AppBaseNs.ShellServices
{
    public abstract partial class Document: SyncScreen,
        IDocument,
        IDocumentBase,
        IHaveStates,
        IAutoDiscover,
        IOrderParentContextResources,
        IDocumentInternal,
        IDocumentBaseInternal,
        ISideDocument,
        IViewLocatorAssistant
    {
        #region Init & register

        /// <summary>
        /// Attaches three fixed properties to every event passing through a document logger. The
        /// values are captured once at construction, so a later DisplayName change does not reach
        /// loggers already built with this enricher.
        /// </summary>
        private class DocumentLogEnricher: ILogEventEnricher
        {
            private readonly LogEventProperty _context;
            private readonly LogEventProperty _runtimeId;
            private readonly LogEventProperty _displayName;

            public DocumentLogEnricher(Type context, int runtimeId, string displayName)
            {
                _context = new LogEventProperty("SourceContext",
                    new ScalarValue(context));
                _runtimeId = new LogEventProperty("RuntimeId",
                    new ScalarValue(runtimeId));
                _displayName = new LogEventProperty("DisplayName",
                    new ScalarValue(displayName));
            }

            public void Enrich(Serilog.Events.LogEvent logEvent, ILogEventPropertyFactory unused)
            {
                // AddPropertyIfAbsent keeps any value the event already carries, so a
                // SourceContext, RuntimeId or DisplayName set explicitly by the caller wins over
                // these defaults.
                logEvent.AddPropertyIfAbsent(_context);
                logEvent.AddPropertyIfAbsent(_runtimeId);
                logEvent.AddPropertyIfAbsent(_displayName);
            }
        }

        /// <summary>
        /// Infrastructure is resolved from the IoC container before OnBaseCreated runs, so
        /// overrides of that hook can use it. Because the hook is virtual and called from the base
        /// constructor, an override runs before the derived constructor body.
        /// </summary>
        protected Document()
        {
            Infrastructure = IoC.Get<IInfrastructure>();

            PotentialDocumentRoles = DocumentRoles.Regular;
            OnBaseCreated();
        }

        protected virtual void OnBaseCreated()
        {
            // Width and Height start as NaN without change notifications, since nothing can be
            // bound to the screen yet.
            SetDefaultSize(false);
        }

        public IInfrastructure Infrastructure { get; }

        /// <summary>
        /// Set when a closing deactivation starts and again in FinalDisposeImpl; TryClose returns
        /// immediately while it is true.
        /// </summary>
        public bool InDisposing { get; protected set; }

        public DocumentRoles PotentialDocumentRoles { get; set; }

        #endregion

        #region Commands

        private ICommand _uiCloseCommand;

        public ICommand UiCloseCommand
        {
            // Created on first read and cached. The default command is always enabled and routes
            // through TryClose, so the close guards and prompts still apply.
            get { return _uiCloseCommand ?? (_uiCloseCommand = CreateUiCloseCommand()); }
        }

        protected virtual ICommand CreateUiCloseCommand()
        {
            return new RelayCommand(p => TryClose(), p => true);
        }

        #endregion Commands

        #region Tools

        private ICustomTools _exportedToWorkspaceBarTools;

        /// <summary>
        /// Only a non-null result is cached: while CreateToolsForExportToWorkspaceBar returns null,
        /// every call invokes the factory again.
        /// </summary>
        public ICustomTools TryGetToolsForExportToWorkspaceBar()
        {
            if (_exportedToWorkspaceBarTools != null)
                return _exportedToWorkspaceBarTools;

            _exportedToWorkspaceBarTools = CreateToolsForExportToWorkspaceBar();
            return _exportedToWorkspaceBarTools;
        }

        protected virtual ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return null;
        }

        public virtual ICustomTools TryGetToolsForModalDialog()
        {
            return null;
        }

        public virtual ICustomTools TryGetToolsForExportToOverview()
        {
            return null;
        }

        #endregion Tools

        #region Modification & protection

        private bool _isModified;

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                // Assigning the current value is a no-op, so OnIsModifiedChanged and its
                // notification fire only on real transitions.
                if (value == _isModified)
                    return;

                _isModified = value;
                OnIsModifiedChanged();
            }
        }

        /// <summary>
        /// Changes the flag without calling OnIsModifiedChanged, so bindings to IsModified are not
        /// told; use it when the notification must be suppressed.
        /// </summary>
        protected void SetIsModifiedProtected(bool value)
        {
            _isModified = value;
        }

        protected virtual void OnIsModifiedChanged()
        {
            NotifyOfPropertyChange(nameof(IsModified));
        }

        private bool _isProtectedFromClosing;
        private string _closeProtectionHint;

        public bool IsProtectedFromClosing
        {
            get { return _isProtectedFromClosing; }
            set
            {
                if (value == _isProtectedFromClosing)
                    return;

                _isProtectedFromClosing = value;
                NotifyOfPropertyChange(nameof(IsProtectedFromClosing));
            }
        }

        /// <summary>
        /// The hint is appended to the close confirmation text in CanCloseCore; null or empty
        /// leaves the confirmation without it.
        /// </summary>
        public void ProtectFromClosing(string hint = null)
        {
            _closeProtectionHint = hint;
            IsProtectedFromClosing = true;
        }

        public void UnprotectFromClosing()
        {
            _closeProtectionHint = null;
            IsProtectedFromClosing = false;
        }

        public bool IsContentLocked { get; private set; }

        /// <summary>
        /// IsContentLocked has a private setter, so this method is the way callers outside the
        /// class make it true; it then gives subclasses the OnContentLocked hook.
        /// </summary>
        public void LockContent()
        {
            IsContentLocked = true;
            OnContentLocked();
        }

        protected virtual void OnContentLocked()
        {
        }

        public bool IsDisposeOnModalWindowClose { get; set; } = true;

        #endregion Modification & protection

        #region Closing

        public virtual bool CanCloseBySystemUi()
        {
            return true;
        }

        /// <summary>
        /// During shutdown all prompts are skipped and closing is allowed. A False result still
        /// closes while re-login is in progress; ThrowException aborts the whole close operation
        /// with BelbenoCancelException instead of a plain refusal.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            if (Infrastructure.InShutdown)
            {
                callback(true);
                return;
            }

            // When an override returns CallbackHandled, the base never calls the callback, so that
            // override must call it itself.
            switch (CanCloseCore(callback))
            {
                case CanCloseReturnCode.True:
                    callback(true);
                    return;

                case CanCloseReturnCode.False:
                    callback(Infrastructure.InReLogin);
                    return;

                case CanCloseReturnCode.ThrowException:
                    throw new BelbenoCancelException();

                case CanCloseReturnCode.CallbackHandled:
                    return;

                // Any unrecognised return code allows the close.
                default:
                    callback(true);
                    return;
            }
        }

        /// <summary>
        /// Alternative modified-data prompt offering save-then-close or close-without-saving.
        /// Cancelling the selection aborts through ThrowException. Choice 1 saves before allowing
        /// the close, and choice 2 allows it without saving. The callback is not used.
        /// </summary>
        protected virtual CanCloseReturnCode CanCloseCoreJohnSuper(Action<bool> callback)
        {
            if (IsModified)
            {
                Infrastructure.Shell.ActivateWorkspaceHolder(TryGetWorkspaceHolder(), null);

                var what = GetText(TextId.CloseWhat);

                var selected = GetGlobalModalService().TrySelect(out int choice, new SelectDialogOptions
                {
                    Title = GetSaveModifiedDataDialogTitle(),
                    Content = "Выберите действие:",
                    CancelButtonContent = "Прервать операцию",
                    Values = new Dictionary<int, string>
                    {
                        { 1, "Сохранить изменения, закрыть " + what + ", продолжить операцию" },
                        { 2, "Не сохранять изменения, закрыть " + what + ", продолжить операцию" }
                    }
                });

                if (!selected)
                    return CanCloseReturnCode.ThrowException;

                switch (choice)
                {
                    case 1:
                        SaveDataOnClose();
                        break;

                    case 3:
                        return CanCloseReturnCode.ThrowException;
                }
            }

            return CanCloseReturnCode.True;
        }

        /// <summary>
        /// Runs up to two prompts in order: the close-protection confirmation first, then the
        /// modified-data prompt. Declining either returns ThrowException. With neither flag set, it
        /// allows the close without any dialog. The callback parameter is unused here.
        /// </summary>
        protected virtual CanCloseReturnCode CanCloseCore(Action<bool> callback)
        {
            if (IsProtectedFromClosing)
            {
                // The holder containing this document is activated before each prompt so the
                // dialog refers to a visible page.
                Infrastructure.Shell.ActivateWorkspaceHolder(TryGetWorkspaceHolder(), null);

                // Example: a hint of "printing" adds a colon, a blank line and "printing" after
                // the confirmation text; with no hint nothing is appended.
                var hint = string.IsNullOrEmpty(_closeProtectionHint)
                    ? ""
                    : ":" + Environment.NewLine + Environment.NewLine + _closeProtectionHint;

                if (!GetGlobalModalService().Confirm(
                        $"Подтвердите закрытие {GetText(TextId.ConfirmCloseWhat)} «{DisplayName}» {hint}",
                        "Закрыть"))
                    return CanCloseReturnCode.ThrowException;
            }

            if (IsModified)
            {
                Infrastructure.Shell.ActivateWorkspaceHolder(TryGetWorkspaceHolder(), null);

                // The save/discard/cancel dialog is offered only when the subclass reports it can
                // save and the user action is CloseSinglePage; in every other case the user gets a
                // plain confirm-discard dialog.
                if (IsSaveFacility() && Infrastructure.UserAction == UserAction.CloseSinglePage)
                {
                    var result = GetGlobalModalService().ConfirmSave(new ConfirmSaveDialogOptions
                    {
                        Content = "Сохранить изменения перед закрытием " + GetText(TextId.ConfirmCloseWhat) + "?"
                    });

                    // A result other than SaveChanges or Cancel falls through and allows the close
                    // without saving.
                    switch (result)
                    {
                        case ConfirmSaveDialogResult.SaveChanges:
                            SaveDataOnClose();
                            break;

                        case ConfirmSaveDialogResult.Cancel:
                            return CanCloseReturnCode.ThrowException;
                    }
                }
                else if (!GetGlobalModalService().Confirm(
                             $"Подтвердите закрытие {GetText(TextId.ConfirmCloseWhat)} «{DisplayName}» без сохранения, измененные данные будут потеряны",
                             "Всё равно закрыть"))
                {
                    return CanCloseReturnCode.ThrowException;
                }
            }

            return CanCloseReturnCode.True;
        }

        protected virtual string GetSaveModifiedDataDialogTitle()
        {
            return DisplayName + ": Данные редактировались.";
        }

        protected virtual bool IsSaveFacility()
        {
            return false;
        }

        protected virtual void SaveDataOnClose()
        {
        }

        /// <summary>
        /// Chooses the word for the holder kind: window for ShellWindows, panel for ShellSplit, tab
        /// otherwise, including when there is no holder. The two ids give two grammatical forms of
        /// that word, and an unknown id yields null.
        /// </summary>
        protected string GetText(TextId id)
        {
            switch (id)
            {
                case TextId.CloseWhat:
                    switch (TryGetWorkspaceHolder()?.OwnerType)
                    {
                        case WorkspaceOwnerType.ShellWindows:
                            return "окно";
                        case WorkspaceOwnerType.ShellSplit:
                            return "панель";
                        default:
                            return "вкладку";
                    }

                case TextId.ConfirmCloseWhat:
                    switch (TryGetWorkspaceHolder()?.OwnerType)
                    {
                        case WorkspaceOwnerType.ShellWindows:
                            return "окна";
                        case WorkspaceOwnerType.ShellSplit:
                            return "панели";
                        default:
                            return "вкладки";
                    }

                default:
                    return null;
            }
        }

        #endregion Closing

        #region Lifecycle

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnActivate()
        {
            JoLog.Write(EnsureLogger, LogEventLevel.Debug, 10, 50,
                () => $"Document[{RuntimeId}].OnActivate");

            // Polling start is posted asynchronously, so it runs after base activation completes
            // and sees IsActive as true; it still takes effect only once the view is loaded.
            base.OnActivate();

            TryChangePollingState(PollingState.Started, isSync: false);
        }

        protected override void OnDeactivate(bool close)
        {
            JoLog.Write(EnsureLogger, LogEventLevel.Debug, 10, 50,
                () => $"Document[{RuntimeId}].OnDeactivate({close})");

            // InDisposing is raised before the base deactivation, so TryClose calls made while it
            // runs return early.
            if (close)
                InDisposing = true;

            base.OnDeactivate(close);

            // Stopping or suspending is synchronous, so OnPollingStopped or OnPollingSuspended
            // finishes before FinalDispose releases resources.
            TryChangePollingState(close ? PollingState.Stopped : PollingState.Suspended, isSync: true);

            if (close)
                FinalDispose();
        }

        protected override void OnViewAttached(object view, object context)
        {
        }

        protected override async void OnViewLoaded(object view)
        {
            // The flag is set before ViewLoaded is raised so handlers and ExecuteAfterViewLoad see
            // the view as loaded. Polling is requested only after ViewLoadedHook completes, which
            // covers an activation that happened before the view existed.
            _isViewLoaded = true;

            EnsureParentContextResources();

            ViewLoaded?.Invoke(this, EventArgs.Empty);

            await ViewLoadedHook();

            TryChangePollingState(PollingState.Started, isSync: false);
        }

        protected virtual Task ViewLoadedHook()
        {
            return Task.CompletedTask;
        }

        public virtual void Suspend()
        {
        }

        public virtual void Resume()
        {
        }

        bool ISideDocument.OnShow()
        {
            return SideDocument_OnShow();
        }

        protected virtual bool SideDocument_OnShow()
        {
            return true;
        }

        #endregion Lifecycle

        #region Resources

        private readonly IContextResourceManager _contextResourceManager = ContextResourceManager.Instance;

        /// <summary>
        /// -1 means no parent context resources are selected, and EnsureParentContextResources then
        /// does nothing.
        /// </summary>
        private int _parentContextResourcesIndex = -1;

        public EventHandlerCollection<int, object> EnsureParentContextResourcesEvent { get; } = new EventHandlerCollection<int, object>();

        #endregion

        #region View

        public EventHandlerCollection ContentLoadedEvent { get; } = new EventHandlerCollection();

        #endregion IView

        #region RuntimeId

        /// <summary>
        /// Assigned once per instance and used in log messages and the RuntimeId log property to
        /// tell documents apart.
        /// </summary>
        public int RuntimeId { get; } = GlobalUtil.NextRuntimeId();

        #endregion RuntimeId

        #region Logger

        public ILogger Logger
        {
            get { return OnFlyLogger; }
        }

        public ILogger FixedLogger
        {
            get { return EnsureLogger(); }
        }

        /// <summary>
        /// Builds a new logger on every read, so it reflects the current DisplayName; Logger
        /// returns this one too.
        /// </summary>
        public ILogger OnFlyLogger
        {
            get { return MakeLogger(); }
        }

        private ILogger _logger;

        /// <summary>
        /// Built on the first call and then reused, so its DisplayName property is frozen at that
        /// moment. When JoLog reports no destination, the no-op logger is cached instead and keeps
        /// being returned afterwards.
        /// </summary>
        public ILogger EnsureLogger()
        {
            if (_logger == null)
            {
                _logger = JoLog.DestinationExists()
                    ? MakeLogger()
                    : Serilog.Core.Logger.None;
            }

            if (_logger == null)
            {
                _logger = Serilog.Core.Logger.None;
            }

            return _logger;
        }

        /// <summary>
        /// Each call creates a new contextual logger from the global Log.Logger with a fresh
        /// enricher.
        /// </summary>
        protected virtual ILogger MakeLogger()
        {
            return Log.Logger.ForContext(new DocumentLogEnricher(GetType(), RuntimeId, DisplayName));
        }

        #endregion Logger

        #region Polling

        /// <summary>
        /// None makes TryChangePollingState ignore every request, so the state stays None and no
        /// polling hook ever runs.
        /// </summary>
        public virtual PollingStartApproach PollingStartApproach => PollingStartApproach.None;

        public PollingState PollingState { get; private set; }

        private void TryChangePollingState(PollingState newState, bool isSync)
        {
            if (PollingStartApproach == PollingStartApproach.None)
                return;

            // isSync true runs the change inline on the UI thread or marshals it with
            // Execute.OnUIThread from other threads. isSync false always posts it with
            // BeginOnUIThread, even from the UI thread, so the caller continues before the change
            // happens.
            Action<Action> invoker = action => action();

            if (isSync)
            {
                if (!UiUtil.UiDispatcher.CheckAccess())
                    invoker = action => Execute.OnUIThread(action);
            }
            else
            {
                invoker = action => Execute.BeginOnUIThread(action);
            }

            invoker(() => TryChangePollingStateImpl(newState));
        }

        private void TryChangePollingStateImpl(PollingState newState)
        {
            var oldState = PollingState;

            JoLog.Write(LogEventLevel.Information, 11, 10,
                () => $"Document[{RuntimeId}].TryChangePollingState(newState={newState}) oldState={oldState}");

            if (newState == oldState)
                return;

            // Transition rules: None accepts Started or Resumed and records Started. Started and
            // Resumed accept only Suspended or Stopped. Suspended accepts Stopped, or
            // Started/Resumed, which both become Resumed. Stopped accepts only Started. Example:
            // Suspended then Started gives Resumed, so OnPollingResumed runs rather than
            // OnPollingStarted.
            switch (oldState)
            {
                case PollingState.None:
                    if (newState != PollingState.Started && newState != PollingState.Resumed)
                        return;
                    newState = PollingState.Started;
                    break;

                case PollingState.Started:
                case PollingState.Resumed:
                    if (newState != PollingState.Suspended && newState != PollingState.Stopped)
                        return;
                    break;

                case PollingState.Suspended:
                    if (newState == PollingState.Started || newState == PollingState.Resumed)
                        newState = PollingState.Resumed;
                    else if (newState != PollingState.Stopped)
                        return;
                    break;

                case PollingState.Stopped:
                    if (newState != PollingState.Started)
                        return;
                    JoLog.Write(LogEventLevel.Information, 11, 10,
                        () => $"Document[{RuntimeId}] Повторный старт Polling. НЕБЕЗоБИДНАЯ ЗАПЛаТКА");
                    break;

                default:
                    return;
            }

            // Start or resume is refused while inactive, before the view is loaded, or for Smart
            // without a DocId. The state is left as it was, so a later request from OnActivate,
            // OnViewLoaded or TryChangeDocIdAsync can succeed. Example: activation before the view
            // loads leaves None, then OnViewLoaded moves it to Started.
            if (newState == PollingState.Started || newState == PollingState.Resumed)
            {
                if (!IsActive)
                    return;

                if (!_isViewLoaded)
                    return;

                if (PollingStartApproach == PollingStartApproach.Smart && VarKey.IsNull(DocId))
                    return;
            }

            // The new state is stored before the hooks run, so it stays in effect even if
            // OnPollingStateChanged throws.
            PollingState = newState;

            try
            {
                OnPollingStateChanged(oldState, newState);
            }
            catch (Exception e)
            {
                JoLog.Write(LogEventLevel.Warning, $"Document[{RuntimeId}:{DisplayName}] ОШИБКА OnPollingStateChanged({oldState}, {newState}): {e.Message}");

                Infrastructure.ToastService.ShowError(this, $"ОШИБКА OnPollingStateChanged({oldState}, {newState}): {e.Message}", true);

                // BelbenoIgnoreException is only logged; any other error is rethrown after the
                // toast.
                if (e is BelbenoIgnoreException ignoreException)
                    JoLog.Write(LogEventLevel.Error, 10, 10, $"Document[{RuntimeId}:{DisplayName}]", ignoreException);
                else
                    OikException.SafeReThrow(e, null);
            }

            JoLog.Write(LogEventLevel.Information, 11, 10,
                () => $"Document[{RuntimeId}]: PollingState = {PollingState}");
        }

        protected void ContinuePoll(Action action)
        {
            // The state check runs on the UI thread when the action is about to execute, so a
            // callback arriving after suspension or stop is dropped.
            if (action == null)
                return;

            Execute.OnUIThread(() =>
            {
                if (PollingState == PollingState.Started || PollingState == PollingState.Resumed)
                    action();
            });
        }

        protected virtual void OnPollingStateChanged(PollingState oldState, PollingState newState)
        {
            // Each state calls its specific hook and then the paired one. The flag is true for
            // Started as the first activation and for Stopped as the last deactivation, and false
            // for Resumed and Suspended.
            switch (newState)
            {
                case PollingState.Started:
                    OnPollingStarted();
                    OnPollingActivated(true);
                    return;

                case PollingState.Resumed:
                    OnPollingResumed();
                    OnPollingActivated(false);
                    return;

                case PollingState.Suspended:
                    OnPollingSuspended();
                    OnPollingDeactivated(false);
                    return;

                case PollingState.Stopped:
                    OnPollingStopped();
                    OnPollingDeactivated(true);
                    return;
            }
        }

        protected virtual void OnPollingActivated(bool isFirst)
        {
        }

        protected virtual void OnPollingDeactivated(bool isLast)
        {
        }

        protected virtual void OnPollingStarted()
        {
        }

        protected virtual void OnPollingSuspended()
        {
        }

        protected virtual void OnPollingResumed()
        {
        }

        protected virtual void OnPollingStopped()
        {
        }

        #endregion Polling

        #region Dispose

        protected virtual ActionExecuteType ThreadForDispose => default(ActionExecuteType);

        public void FinalDispose()
        {
            // Runs the teardown through UiUtil.Execute on the thread selected by ThreadForDispose.
            UiUtil.Execute(FinalDisposeImpl, ThreadForDispose);
        }

        private void FinalDisposeImpl()
        {
            InDisposing = true;
            Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose(false) a second
            // time after a full dispose.
            GC.SuppressFinalize(this);
        }

        ~Document()
        {
            // Finalizer path: only ReleaseUnmanagedResources runs, because managed objects must
            // not be touched during finalization.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();

            if (disposing)
                ReleaseManagedResources();
        }

        protected virtual void ReleaseManagedResources()
        {
        }

        protected virtual void ReleaseUnmanagedResources()
        {
        }

        #endregion Dispose
    }
}
