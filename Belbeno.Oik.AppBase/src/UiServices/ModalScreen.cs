using System.Collections.Generic;
using System.Windows.Threading;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// A workspace's local modal dialogs: a stack shown over the workspace, the top one active.
    /// Visible while any dialog is open. The workspace suspends it (the top dialog deactivates)
    /// and resumes it with its own activation, and closes the dialogs when it closes. The dialog's
    /// place can be fixed (left/top) or left to the layout, and its size toggled to full.
    /// </summary>
    public sealed class ModalScreen : SyncScreen, IModalScreen, IDialogService, IDialogServiceInternal, IWorkspaceModalService
    {
        private readonly Stack<IDialogProxyInternal> _dialogs = new();

        public ModalScreen(int ownerRuntimeNpp)
        {
            OwnerRuntimeNpp = ownerRuntimeNpp;
        }

        public int OwnerRuntimeNpp { get; }

        public bool Visible => _dialogs.Count > 0;

        public EventHandlerCollection<bool, object> VisibleChangedEvent { get; } = new();

        public IDocument Document => _dialogs.Count > 0 ? _dialogs.Peek().Document : null;

        public double Left { get; private set; } = double.NaN;

        public double Top { get; private set; } = double.NaN;

        public bool IsFullSize { get; private set; }

        #region Dialogs

        public Task<bool> ShowAsync(IDocument document, Action<IDialogProxy> prepareDialog = null, Func<bool> onOk = null)
            => ShowCore(document, prepareDialog, onOk);

        public Task<bool> ShowAsync(IDocument document, object viewContext, Action<IDialogProxy> prepareDialog, Func<bool> onOk = null)
            => ShowCore(document, proxy =>
            {
                ((IDialogProxyInternal)proxy).MemContext = viewContext;
                prepareDialog?.Invoke(proxy);
            }, onOk);

        public Task<bool> ShowAsync(IDocument document, string title)
            => ShowCore(document, proxy => proxy.Caption = title, null);

        public Task<bool> ShowModalAsync(IDocument document, Action<IDialogContext> prepareDialog = null, Func<bool> onOk = null)
            => ShowCore(document, null, onOk);

        /// <summary>Cancels the open dialogs, the top one first.</summary>
        public void CloseDialogs()
        {
            foreach (var dialog in _dialogs.ToArray())
                dialog.Close(false);
        }

        private Task<bool> ShowCore(IDocument document, Action<IDialogProxy> prepareDialog, Func<bool> onOk)
        {
            var proxy = new DialogProxy<IDocument>(this, document, out var onceTask, onOk);
            prepareDialog?.Invoke(proxy);
            if (_dialogs.Count > 0)
                _ = _dialogs.Peek().Document.DeactivateAsync(false);
            _dialogs.Push(proxy);
            _ = document.ActivateAsync();
            OnDialogsChanged();
            return onceTask;
        }

        DialogGenesis IDialogServiceInternal.DialogGenesis => DialogGenesis.LocalModal;

        DocumentOwnerType IDialogServiceInternal.DocumentOwnerType => DocumentOwnerType.ModalScreen;

        /// <summary>The closed dialog leaves the stack; the one under it becomes active.</summary>
        void IDialogServiceInternal.OnCloseDialog(IDialogProxyInternal dialogProxy)
        {
            if (_dialogs.Count == 0 || !ReferenceEquals(_dialogs.Peek(), dialogProxy))
                return;
            _ = _dialogs.Pop().Document.DeactivateAsync(true);
            if (_dialogs.Count > 0 && IsActive)
                _ = _dialogs.Peek().Document.ActivateAsync();
            OnDialogsChanged();
        }

        private void OnDialogsChanged()
        {
            NotifyOfPropertyChange(nameof(Document));
            NotifyOfPropertyChange(nameof(Visible));
            VisibleChangedEvent.Raise(Visible, Document);
        }

        #endregion Dialogs

        #region Workspace lifecycle

        public void Resume()
        {
            Activate();
            if (_dialogs.Count > 0)
                _ = _dialogs.Peek().Document.ActivateAsync();
        }

        public void Suspend()
        {
            if (_dialogs.Count > 0)
                _ = _dialogs.Peek().Document.DeactivateAsync(false);
        }

        /// <summary>Closing the workspace cancels its dialogs, the top one first.</summary>
        protected override void OnDeactivate(bool close)
        {
            if (!close)
                return;
            foreach (var dialog in _dialogs.ToArray())
                dialog.Close(false, calledBySystemUi: true);
        }

        #endregion Workspace lifecycle

        #region Focus, place, size

        /// <summary>Gives the top dialog the focus, now or once the dispatcher is idle.</summary>
        public void ValidateFocus(bool isDelayed)
        {
            if (!Visible)
                return;
            if (isDelayed)
                Dispatcher.CurrentDispatcher.BeginInvoke(() => TryInitializeFocus(), DispatcherPriority.ApplicationIdle);
            else
                TryInitializeFocus();
        }

        public bool TryInitializeFocus() => Document is IFocusSupport focusSupport && focusSupport.TryInitializeFocus();

        public void FixLocation(double left, double top)
        {
            Left = left;
            Top = top;
            NotifyOfPropertyChange(nameof(Left));
            NotifyOfPropertyChange(nameof(Top));
        }

        public void UnFixLocation() => FixLocation(double.NaN, double.NaN);

        public void ToggleSize()
        {
            IsFullSize = !IsFullSize;
            NotifyOfPropertyChange(nameof(IsFullSize));
        }

        #endregion Focus, place, size
    }
}
