using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// One shown dialog: its document (whose parent it becomes, so the document's TryClose comes
    /// here), caption, size mode and options. Closing with OK first asks OnOk, which may keep the
    /// dialog open; the result goes once to the awaiting task or the exit callback, then the
    /// service that showed the dialog removes it.
    /// </summary>
    internal sealed class DialogProxy<TDoc> : IDialogProxyInternal where TDoc : class, IDocument
    {
        private readonly IDialogServiceInternal _service;
        private readonly TDoc _document;
        private readonly TaskCompletionSource<bool> _completion;
        private readonly Action<bool, TDoc> _exitCallback;
        private bool _isClosed;

        public DialogProxy(IDialogServiceInternal service, TDoc document, out Task<bool> onceTask, Func<bool> onOk)
            : this(service, document, onOk)
        {
            _completion = new TaskCompletionSource<bool>();
            onceTask = _completion.Task;
        }

        public DialogProxy(IDialogServiceInternal service, TDoc document, Action<bool, TDoc> exitCallback, Func<bool> onOk)
            : this(service, document, onOk)
        {
            _exitCallback = exitCallback;
        }

        private DialogProxy(IDialogServiceInternal service, TDoc document, Func<bool> onOk)
        {
            _service = service;
            _document = document;
            OnOk = onOk;
            var internalDocument = (IDocumentBaseInternal)document;
            internalDocument.OwnerType = service.DocumentOwnerType;
            internalDocument.Parent = this;
        }

        public IDocument Document => _document;
        public string Caption { get; set; }
        public ResizeMode ResizeMode { get; set; } = ResizeMode.CanResize;
        public Func<bool> OnOk { get; }
        public DialogOptions DialogOptions { get; set; } = DialogOptions.Default;
        public object MemContext { get; set; }

        /// <summary>The document's own TryClose closes the dialog with its result.</summary>
        public bool OverrideDocumentTryClose(bool dialogResult)
        {
            Close(dialogResult);
            return true;
        }

        public void Close(bool dialogResult, bool calledBySystemUi = false, bool windowIsClosed = false)
        {
            if (_isClosed)
                return;
            if (dialogResult && OnOk != null && !OnOk())
                return;
            _isClosed = true;
            _service.OnCloseDialog(this);
            var internalDocument = (IDocumentBaseInternal)_document;
            internalDocument.Parent = null;
            internalDocument.OwnerType = DocumentOwnerType.None;
            _completion?.TrySetResult(dialogResult);
            _exitCallback?.Invoke(dialogResult, _document);
        }
    }
}
