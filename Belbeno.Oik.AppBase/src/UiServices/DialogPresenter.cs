using AppBaseNs.Interfaces;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// What a global modal dialog's window shows: the dialog's document under its caption, with
    /// the dialog's options (header type, close button). The proxy closing the dialog closes the
    /// window; the window closed by the user cancels the dialog.
    /// </summary>
    public sealed class DialogPresenter : SyncScreen
    {
        private readonly IDialogProxyInternal _proxy;

        internal DialogPresenter(IDialogProxyInternal proxy)
        {
            _proxy = proxy;
            DisplayName = proxy.Caption ?? proxy.Document.DisplayName;
        }

        public IDocument Document => _proxy.Document;

        public DialogOptions DialogOptions => _proxy.DialogOptions;

        public string Caption => DisplayName;

        protected override void OnActivate()
        {
            _ = Document.ActivateAsync();
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
                _proxy.Close(false, calledBySystemUi: true, windowIsClosed: true);
        }

        /// <summary>The proxy has closed: the window closes with the dialog's result.</summary>
        internal void CloseWindow(bool dialogResult) => TryClose(dialogResult);
    }
}
