/*
 * Modal dialog that runs a caller-supplied async process body, shows its progress messages and
 * lets the user cancel it. The static ShowModal and ShowAsync helpers build the dialog, let
 * configureHandler adjust it, fill in a default size through ConfigureComplete and hand it to a
 * dialog service. On the first polling activation the body starts, by default on the thread pool,
 * and receives the dialog itself as IProcessDialogApi so it can post messages and poll for
 * cancellation. ExecuteCoreCore maps the outcome to a ProcessResult. OnProcessComplete then runs
 * on the UI thread, writes a closing message, enables Close and calls the done handler. While the
 * stage is Started, the dialog refuses to close.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using System.Threading;
using System.Linq;
using ExecutionContext = System.Threading.ExecutionContext;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Dialogs
{
    public class ProcessDialog : DialogBase, IProcessDialog, IProcessDialogApi
    {
        public static void ShowModal(IGlobalModalService dialogService, string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception> processDoneHandler = null, double width = Double.NaN, double height = Double.NaN, Action<IProcessDialog, DialogGenesis> configureHandler = null)
        {
            // This overload always uses the global-modal genesis. A NaN width or height means the
            // default from ConfigureComplete applies.
            DialogGenesis dialogGenesis = DialogGenesis.GlobalModal;
            ProcessDialog dialog = new ProcessDialog(allowCancel, processBodyHandler, processDoneHandler) { Width = width, Height = height };
            // configureHandler runs before ConfigureComplete, so any size it sets is kept rather
            // than replaced by the defaults.
            configureHandler?.Invoke(dialog, dialogGenesis);
            dialog.ConfigureComplete(dialogGenesis);
            dialogService.ShowModal<ProcessDialog>(dialog, title);
        }

        public static void ShowModal(string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception> processDoneHandler = null, double width = Double.NaN, double height = Double.NaN, Action<IProcessDialog, DialogGenesis> configureHandler = null)
		{
            ShowModal(IoC.Get<IGlobalModalService>(), title, allowCancel, processBodyHandler, processDoneHandler, width, height, configureHandler);
        }

        public static async Task ShowAsync(IDialogService dialogService, string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception> processDoneHandler = null, double width = Double.NaN, double height = Double.NaN, Action<IProcessDialog, DialogGenesis> configureHandler = null)
        {
            // The cast requires the service to also implement IDialogServiceInternal; otherwise it
            // throws InvalidCastException.
            DialogGenesis dialogGenesis = ((IDialogServiceInternal)dialogService).DialogGenesis;
            ProcessDialog dialog = new ProcessDialog(allowCancel, processBodyHandler, processDoneHandler) { Width = width, Height = height };
            configureHandler?.Invoke(dialog, dialogGenesis);
            dialog.ConfigureComplete(dialogGenesis);
            await dialogService.ShowAsync(dialog, title);
        }

        public static async Task ShowAsync(IDocument owner, string title, AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception> processDoneHandler = null, double width = Double.NaN, double height = Double.NaN, Action<IProcessDialog, DialogGenesis> configureHandler = null)
        {
            // Delegates to the overload above, using the owner's relevant modal service.
            await ShowAsync((IDialogService)owner.GetRelevantModalService(), title, allowCancel, processBodyHandler, processDoneHandler, width, height, configureHandler);
        }


        #region reason
        /// <summary>
        /// Decides whether Cancel is offered at all, and whether it asks for confirmation first.
        /// </summary>
        private readonly AllowType _allowCancel;

        /// <summary>Delegate of the process body code</summary>
        private readonly Func<IProcessDialogApi, Task> _processBodyHandler;

        /// <summary>Delegate for process completion code</summary>
        private readonly Action<IProcessDialogApi, ProcessResult, Exception> _processDoneHandler;

        /// <summary>Provides the control of a process from the outside</summary>
        private readonly CancellationTokenSource _processCts;

        /// <summary>Cancellation process token</summary>
        public CancellationToken CancellationToken => _processCts.Token;

        /// <summary>Current processing state</summary>
        private ProcessStage _processStage;

        /// <summary>Process result</summary>
        public ProcessResult ProcessResult { get; private set; }
        #endregion

        #region reason Message
        public class MessageItem
        {
            public string Message { get; set; }

            public override string ToString()
            {
                return Message;
            }
        }

        /// <summary>
        /// Readonly and set to ThreadPool, so Execute always takes the Task.Run branch.
        /// </summary>
        private readonly ExecutionContextType _executionContextType = ExecutionContextType.ThreadPool;

        private MessageItem _currentMessage;
        public MessageItem CurrentMessage
        {
            get { return _currentMessage; }
            set { this.SetPropertyValue(ref _currentMessage, value); }
        }
        #endregion

        #region reason UI
        /// <summary>
        /// True only while the body runs, no result is set and no cancel has been requested. For
        /// example, after one cancel request it turns false and the button disables.
        /// </summary>
        public bool CancelEnabled => _allowCancel!= AllowType.False && _processStage == ProcessStage.Started && ProcessResult == ProcessResult.Undefined && !_processCts.IsCancellationRequested;

        /// <summary>
        /// Set once, in OnProcessComplete, and never reset, so Close becomes available only after
        /// the process ends.
        /// </summary>
        public bool CloseEnabled { get; private set; }

        public ICommand CancelCommand { get; }
        public ICommand CloseCommand { get; }
#endregion

        #region reason Navigation
        public override DialogOptions GetDialogOptions()
        {
            // Escape, outside clicks and the header close button are all turned off, so none of
            // them can interrupt a running process.
            return new DialogOptions(DialogHeaderType.NormalHeader, false) { UsesCloseButton = false, CloseWhenEscape=false, CloseWhenClickOutside=false };
        }

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.Simple;


        #endregion

        public BindableCollection<MessageItem> Messages { get; } = new BindableCollection<MessageItem>();

		public ProcessDialog(AllowType allowCancel, Func<IProcessDialogApi, Task> processBodyHandler, Action<IProcessDialogApi, ProcessResult, Exception> processDoneHandler = null)
        {
            _processBodyHandler = processBodyHandler;
            _processDoneHandler = processDoneHandler;
            _allowCancel = allowCancel;
            _processCts = new CancellationTokenSource();
            // Both commands ignore their parameter.
            CancelCommand = new RelayCommand(_ => CancelCommandImpl());
            CloseCommand = new RelayCommand(_ => CloseCommandImpl());
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(ProcessDialogView));
        }

        public void ConfigureComplete(DialogGenesis dialogGenesis)
        {
            // Defaults apply only to dimensions still NaN after the caller and configureHandler:
            // 820 wide by 880 high.
            if (Double.IsNaN(Height)) Height = 880;
            if (Double.IsNaN(Width)) Width = 820;
        }

        private void ConfigureCompleteExtra(DialogGenesis dialogGenesis)
        {
        }

        protected override void ReleaseManagedResources()
        {
            // Disposes the token source created in the constructor.
            _processCts?.Dispose();
        }

        private void CloseCommandImpl()
        {
            TryClose(false);
        }

        public override bool CanCloseBySystemUi()
        {
            // Closing from system UI and through TryClose are both refused while the stage is
            // Started.
            return _processStage != ProcessStage.Started;
        }

        protected override bool ContinueTryClose(bool? dialogResult)
        {
            return _processStage != ProcessStage.Started;
        }

        private void CancelCommandImpl()
        {
            // Guards against an invocation arriving after the state has already changed.
            if (!CancelEnabled)
            {
                return;
            }

            // Only TrueWithConfirmation asks first; if the user declines, nothing is cancelled.
            if (_allowCancel == AllowType.TrueWithConfirmation)
            {
                bool result = GetGlobalModalService().Confirm(new ConfirmDialogOptions
                {
                    Title = "Прерывание процесса",
                    Content = "Подтвердите что прерываете процесс",
                    OkButtonContent = "Прервать процесс",
                }) ;
                if (!result)
                {
                    return;
                }
            }
            CancelCore();
        }

        private void CancelCore()
        {
            // Checked again because the process may have finished while the confirmation dialog
            // was open.
            if (_processStage != ProcessStage.Started)
            {
                return;
            }
            if (_processCts.IsCancellationRequested)
            {
                return;
            }
            // Cancel only signals the token; the body must observe it, for example through
            // ThrowIfCancellationRequested, for the process to stop.
            _processCts?.Cancel();
            NotifyOfPropertyChange(() => CancelEnabled);
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            try
            {
                // The owner-type mapping runs on the first activation only; any other owner type
                // throws.
                if (isFirst)
                {
                    switch (OwnerType)
                    {
                        case DocumentOwnerType.Window:
                            ConfigureCompleteExtra(DialogGenesis.GlobalModal);
                            break;
                        case DocumentOwnerType.ModalScreen:
                            ConfigureCompleteExtra(DialogGenesis.LocalModal);
                            break;
                        case DocumentOwnerType.SideScreen:
                            ConfigureCompleteExtra(DialogGenesis.LocalUnmodal);
                            break;
                        default:
                            throw new Exception($"Bad OwnerType:{OwnerType}");
                    }
                }
                // Creating the task only when none exists keeps later activations from running the
                // body a second time.
                if (_executingTask == null)
                    _executingTask = Execute(_processCts.Token);
                bool isCompleted = _executingTask.IsCompleted;
            }
            catch (Exception e)
            {
            }
        }

        private Task _executingTask;

        private Task Execute(CancellationToken cancelToken)
        {
            if (_executionContextType == ExecutionContextType.ThreadPool)
            {
                // The token given to Task.Run only prevents the start if it is already cancelled;
                // after that, stopping depends on the body.
                return Task.Run(async () => { await ExecuteCore(cancelToken); }, cancelToken);
            }
            else
            {
                return ExecuteCore(cancelToken);
            }
        }

        private async Task ExecuteCore(CancellationToken stopToken)
        {
            try
            {
                await ExecuteCoreCore(stopToken);
            }
            catch (Exception e)
            {
            }
        }

        private async Task ExecuteCoreCore(CancellationToken stopToken)
        {
            // Stage and result are reset and the bound flags are notified before the body runs, so
            // Cancel becomes enabled while it works.
            _processStage = ProcessStage.Started;
            ProcessResult = ProcessResult.Undefined;
            NotifyOfPropertyChange(() => CancelEnabled);
            NotifyOfPropertyChange(() => CloseEnabled);
            Exception outerException = null;
            // BelbenoCancelException and TaskCanceledException count as cancelled; any other
            // exception, including an OperationCanceledException that is not a
            // TaskCanceledException, counts as an error.
            try
            {
                // The body gets this dialog as its API, so its message and cancellation calls come
                // back to this instance.
                await _processBodyHandler(this);
                _processStage = ProcessStage.Done;
                ProcessResult = ProcessResult.Success;
            }
            catch (BelbenoCancelException e)
            {
                _processStage = ProcessStage.Done;
                ProcessResult = ProcessResult.Canceled;
            }
            catch (TaskCanceledException e)
            {
                _processStage = ProcessStage.Done;
                ProcessResult = ProcessResult.Canceled;
            }
            catch (Exception e)
            {
                _processStage = ProcessStage.Done;
                ProcessResult = ProcessResult.Error;
                outerException = e;
            }
            // Completion is sent to the UI thread because it changes Messages and bound
            // properties. The exception is null unless the result is Error.
            await UiUtil.OnUIThreadAsync(new Action<ProcessResult, Exception>(OnProcessComplete), ProcessResult, outerException);
        }

        /// <summary>Actions on completion of the process</summary>
        /// <param name="processResult"></param>
        /// <param name="exception"></param>
        private void OnProcessComplete(ProcessResult processResult, Exception exception)
        {
            // Notifying CancelEnabled here disables Cancel, since the stage is no longer Started.
            CloseEnabled = true;
            NotifyOfPropertyChange(() => CancelEnabled);
            NotifyOfPropertyChange(() => CloseEnabled);

            // A separator line sets the closing status apart from the process's own messages.
            AddMessageCore("=========");
            switch (processResult)
            {
                case ProcessResult.Success:

                    AddMessageCore("Процесс успешно завершен.");
                    break;
                case ProcessResult.Error:
                    // The null-conditional leaves only the prefix if no exception object is
                    // present.
                    AddMessageCore("ОШИБКА: " + exception?.Message);
                    break;
                case ProcessResult.Canceled:
                    AddMessageCore("Процесс принудительно прерван пользователем");
                    break;
                default:
                    // Reached by any ProcessResult value not listed above.
                    AddMessageCore($"Процесс завершен. Статус: {processResult}");
                    break;
            }

            if (_processDoneHandler!=null)
            {
                // Runs after the closing message, on the UI thread; the ProcessResult property
                // passed here equals processResult.
                _processDoneHandler(this, ProcessResult, exception);
            }
        }

        public bool IsCancellationRequested()
        {
            return _processCts.IsCancellationRequested;
        }

        public void ThrowIfCancellationRequested()
        {
            if (_processCts.IsCancellationRequested)
            {
                // ExecuteCoreCore maps TaskCanceledException to Canceled, so a body that calls
                // this after Cancel ends as Canceled rather than Error.
                throw new TaskCanceledException();
            }
        }

        public async Task ClearMessages()
        {
            await OnUpdate0(ClearMessagesCore);
        }

        private void ClearMessagesCore()
        {
            Messages.Clear();
            CurrentMessage = null;
        }

        /// <summary>
        /// Static, so it is shared by all dialogs. At 1, each UI-thread update waits 1 ms; a
        /// negative value yields instead.
        /// </summary>
        private static int _delay = 1;

        public async Task AddMessage(string message, int verbosity = 0)
        {
            await OnUpdate2(AddMessageCore, message, verbosity);
        }

        public void AddMessageSync(string message, int verbosity = 0)
        {
            // On the UI thread the message is added directly. Blocking there on AddMessage would
            // wait for a continuation that needs that same thread. Off the UI thread, Wait blocks
            // the worker until the update has run.
            if (UiUtil.CheckAccess())
                AddMessageCore(message, verbosity);
            else
                AddMessage(message, verbosity).Wait();
        }

        private void AddMessageCore(string message, int verbosity = 0)
        {
            MessageItem f = new MessageItem() { Message = message };
            Messages.Add(f);
            // CurrentMessage always points at the newest item.
            CurrentMessage = f;
        }

        private async Task OnUpdate0(Action action)
        {
            await OnUpdateCore(action);
        }

        private async Task OnUpdate1<T>(Action<T> action, T state)
        {
            await OnUpdateCore(action, state);
        }

        private async Task OnUpdate2<T1, T2>(Action<T1, T2> action, T1 state1, T2 state2)
        {
            await OnUpdateCore(action, state1, state2);
        }

        /// <summary>
        /// Single path for every UI update. On the UI thread it invokes the action directly and
        /// then awaits a short delay or a yield, handing control back to the dispatcher between
        /// messages. Off the UI thread it forwards the action to UiUtil.OnUIThreadAsync.
        /// </summary>
        private async Task OnUpdateCore(Delegate action, params object[] args)
        {
            if (UiUtil.CheckAccess())
            {
                // DynamicInvoke spreads the args array over the delegate's parameters and wraps
                // any exception the delegate throws in TargetInvocationException.
                action.DynamicInvoke(args);
                if (_delay < 0)
                {
                    await Task.Yield();
                }
                else
                {
                    await Task.Delay(_delay);
                }
            }
            else
            {
                await UiUtil.OnUIThreadAsync(action, args);
            }
        }
    }
}
