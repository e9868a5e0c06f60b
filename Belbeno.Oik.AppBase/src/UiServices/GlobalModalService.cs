/*
 * Each asynchronous show wraps the document in a DialogProxy that carries a completion task,
 * stores the proxy with its presenter in a map, and shows the presenter through the window
 * manager. The proxy's Close calls OnCloseDialog here, which drops the map entry, closes the
 * presenter's window and deactivates the document. A window closed by the user goes the other way:
 * the presenter's deactivation closes the proxy with a false result. The synchronous forms block
 * on the asynchronous ones. They copy the values those forms deliver through callbacks into out
 * parameters.
 */
using System.Collections.Generic;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// Dialogs in modal windows of their own over the application. The asynchronous form shows
    /// the dialog's presenter with the window manager and completes when the dialog closes; the
    /// synchronous forms (Alert, Confirm, TryPrompt...) run the same dialogs, whose window blocks
    /// (ShowDialog) until it closes, and return their results.
    /// </summary>
    public sealed class GlobalModalService : IGlobalModalService, IDialogServiceInternal
    {
        /// <summary>
        /// Opens each dialog window; it gets the presenter, the view context and the window
        /// settings.
        /// </summary>
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Open dialogs, keyed by their proxy. An entry is added before its window is shown and
        /// removed when the proxy closes, so a closed proxy no longer reaches its presenter.
        /// </summary>
        private readonly Dictionary<IDialogProxyInternal, DialogPresenter> _presenters = new();

        public GlobalModalService(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        /// <summary>The dialogs open in modal windows now.</summary>
        public int DialogCount => _presenters.Count;

        #region IDialogService

        /// <summary>
        /// Uses the document's own ViewContext as the view context for the window.
        /// </summary>
        public Task<bool> ShowAsync(IDocument document, Action<IDialogProxy> prepareDialog = null, Func<bool> onOk = null)
            => ShowCoreAsync(document, document.ViewContext, prepareDialog, onOk);

        /// <summary>
        /// Uses the caller's view context instead of the document's.
        /// </summary>
        public Task<bool> ShowAsync(IDocument document, object viewContext, Action<IDialogProxy> prepareDialog, Func<bool> onOk = null)
            => ShowCoreAsync(document, viewContext, prepareDialog, onOk);

        /// <summary>
        /// The only preparation is the caption, which becomes the window's display name.
        /// </summary>
        public Task<bool> ShowAsync(IDocument document, string title)
            => ShowCoreAsync(document, document.ViewContext, proxy => proxy.Caption = title, null);

        /// <summary>
        /// Uses the document's own view context and passes onOk on to the proxy.
        /// </summary>
        public Task<bool> ShowModalAsync(IDocument document, Action<IDialogContext> prepareDialog = null, Func<bool> onOk = null)
            => ShowCoreAsync(document, document.ViewContext, null, onOk);

        /// <summary>
        /// The order of steps matters. prepareDialog runs before the presenter is built because the
        /// presenter's constructor reads Caption once, and the window settings below read
        /// ResizeMode. The result comes from the proxy's task, not from the window.
        /// </summary>
        private async Task<bool> ShowCoreAsync(IDocument document, object viewContext, Action<IDialogProxy> prepareDialog, Func<bool> onOk)
        {
            // The proxy becomes the document's parent and sets its owner type to Window until it
            // closes.
            var proxy = new DialogProxy<IDocument>(this, document, out var onceTask, onOk) { MemContext = viewContext };
            prepareDialog?.Invoke(proxy);
            // The caption set by prepareDialog is taken here; later changes to it do not reach the
            // window.
            var presenter = new DialogPresenter(proxy);
            _presenters.Add(proxy, presenter);
            // The resize mode comes from the proxy (CanResize unless prepareDialog changed it),
            // and the window is centred on its owner.
            var settings = new Dictionary<string, object>
            {
                [nameof(Window.ResizeMode)] = proxy.ResizeMode,
                [nameof(Window.WindowStartupLocation)] = WindowStartupLocation.CenterOwner,
            };
            // The dialog result here comes from the window manager and is dropped. The value
            // returned below is the one the proxy gives its task.
            await _windowManager.ShowDialogAsync(presenter, viewContext, settings);
            // This completes when the proxy closes: with the document's TryClose result (OK first
            // passes onOk), or with false when the user closes the window.
            return await onceTask;
        }

        /// <summary>
        /// Tells the proxies that these dialogs live in windows of their own, not in a workspace.
        /// </summary>
        DialogGenesis IDialogServiceInternal.DialogGenesis => DialogGenesis.GlobalModal;

        /// <summary>
        /// The owner type the proxy gives the document while the dialog is open; it resets to None
        /// on close.
        /// </summary>
        DocumentOwnerType IDialogServiceInternal.DocumentOwnerType => DocumentOwnerType.Window;

        /// <summary>
        /// The proxy calls this once per dialog, after a true result has passed onOk. The window is
        /// closed with true whatever the dialog's result; callers get the real result from the
        /// proxy's task.
        /// </summary>
        void IDialogServiceInternal.OnCloseDialog(IDialogProxyInternal dialogProxy)
        {
            if (_presenters.Remove(dialogProxy, out var presenter))
                presenter.CloseWindow(true);
            // Deactivation with close set is started and not awaited.
            _ = dialogProxy.Document.DeactivateAsync(true);
        }

        #endregion IDialogService

        #region Synchronous forms

        /// <summary>
        /// GetAwaiter().GetResult() blocks the caller and rethrows a failed task's own exception
        /// rather than an AggregateException.
        /// </summary>
        private static T Wait<T>(Task<T> task) => task.GetAwaiter().GetResult();

        private static void Wait(Task task) => task.GetAwaiter().GetResult();

        /// <summary>
        /// The exit callback is not passed to the proxy. It runs here after the proxy has closed,
        /// with the same result it returns.
        /// </summary>
        public bool ShowModal<TDoc>(TDoc document, Action<bool, TDoc> exitCallback = null, Action<IDialogProxy> prepareDialog = null, Func<bool> onOk = null)
            where TDoc : class, IDocument
        {
            var result = Wait(ShowAsync(document, prepareDialog, onOk));
            exitCallback?.Invoke(result, document);
            return result;
        }

        public bool ShowModal<TDoc>(TDoc document, string title) where TDoc : class, IDocument
            => Wait(ShowAsync(document, title));

        /// <summary>
        /// The Alert and Confirm forms block on this service's extension methods of the same names.
        /// </summary>
        public void Alert(AlertDialogOptions options) => Wait(this.AlertAsync(options));

        public void Alert(string content, string okButtonContent = null) => Wait(this.AlertAsync(content, okButtonContent));

        public bool Confirm(ConfirmDialogOptions options) => Wait(this.ConfirmAsync(options));

        public bool Confirm(string content = null, string okButtonContent = null) => Wait(this.ConfirmAsync(content, okButtonContent));

        /// <summary>
        /// If the toggle callback is never invoked, the out value stays false.
        /// </summary>
        public bool ConfirmWithExtraToggle(out bool extraToggleResult, ConfirmDialogOptions options)
        {
            var toggle = false;
            var result = Wait(this.ConfirmWithExtraToggleAsync(value => toggle = value, options));
            extraToggleResult = toggle;
            return result;
        }

        public bool ConfirmWithExtraToggle(out bool extraToggleResult, string content = null, string extraToggleContent = null, string okButtonContent = null)
        {
            var toggle = false;
            var result = Wait(this.ConfirmWithExtraToggleAsync(value => toggle = value, content, extraToggleContent, false, okButtonContent));
            extraToggleResult = toggle;
            return result;
        }

        public ConfirmSaveDialogResult ConfirmSave(ConfirmSaveDialogOptions options) => Wait(this.ConfirmSaveAsync(options));

        /// <summary>
        /// If the callback never supplies a value, the out string stays null whatever the returned
        /// flag.
        /// </summary>
        public bool TryPrompt(out string result, PromptStringDialogOptions options)
        {
            string value = null;
            var ok = Wait(this.TryPromptAsync(v => value = v, options));
            result = value;
            return ok;
        }

        /// <summary>
        /// Packs the loose arguments into prompt options and uses the overload above.
        /// </summary>
        public bool TryPrompt(out string result, string content = null, string okButtonContent = null, string defaultValue = null)
            => TryPrompt(out result, new PromptStringDialogOptions { Content = content, OkButtonContent = okButtonContent, DefaultValue = defaultValue });

        public bool TryPromptStrings(out string[] result, PromptStringsDialogOptions options)
        {
            string[] value = null;
            var ok = Wait(this.TryPromptStringsAsync(v => value = v, options));
            result = value;
            return ok;
        }

        /// <summary>
        /// Packs the labels and defaults into options and uses the overload above.
        /// </summary>
        public bool TryPromptStrings(out string[] result, string[] labels = null, string okButtonContent = null, string[] defaultValues = null)
            => TryPromptStrings(out result, new PromptStringsDialogOptions { Labels = labels, OkButtonContent = okButtonContent, DefaultValues = defaultValues });

        /// <summary>
        /// Out value is 0 if the callback never supplies one.
        /// </summary>
        public bool TryPromptInt(out int result, PromptIntDialogOptions options)
        {
            var value = 0;
            var ok = Wait(this.TryPromptIntAsync(v => value = v, options));
            result = value;
            return ok;
        }

        public bool TryPromptInt(out int result, string content = null, string okButtonContent = null, int defaultValue = 0, string unit = null)
        {
            var value = 0;
            var ok = Wait(this.TryPromptIntAsync(v => value = v, content, okButtonContent, defaultValue, unit));
            result = value;
            return ok;
        }

        public bool TryPromptFloat(out float result, PromptFloatDialogOptions options)
        {
            var value = 0f;
            var ok = Wait(this.TryPromptFloatAsync(v => value = v, options));
            result = value;
            return ok;
        }

        /// <summary>
        /// Precision defaults to 3 and is passed on unchanged with the unit.
        /// </summary>
        public bool TryPromptFloat(out float result, string content = null, string okButtonContent = null, float defaultValue = 0, int precision = 3, string unit = null)
        {
            var value = 0f;
            var ok = Wait(this.TryPromptFloatAsync(v => value = v, content, okButtonContent, defaultValue, precision, unit));
            result = value;
            return ok;
        }

        /// <summary>
        /// The key stays 0 if nothing is selected through the callback.
        /// </summary>
        public bool TrySelect(out int resultKey, SelectDialogOptions options)
        {
            var value = 0;
            var ok = Wait(this.TrySelectAsync(v => value = v, options));
            resultKey = value;
            return ok;
        }

        /// <summary>
        /// Both out values keep their defaults, Guid.Empty and the default binding type, unless the
        /// callback runs; the callback sets them together.
        /// </summary>
        public bool TrySelectDocument(out Guid resultId, out TobBindingType resultBindingType, SelectDocumentOptions options)
        {
            var id = Guid.Empty;
            var bindingType = default(TobBindingType);
            var ok = Wait(this.TrySelectDocumentAsync((g, b) => { id = g; bindingType = b; }, options));
            resultId = id;
            resultBindingType = bindingType;
            return ok;
        }

        /// <summary>
        /// Guid.Empty comes back unless the callback supplies an id.
        /// </summary>
        public bool TrySelectCimEquipment(out Guid resultId, SelectCimEquipmentOptions options)
        {
            var id = Guid.Empty;
            var ok = Wait(this.TrySelectCimEquipmentAsync(g => id = g, options));
            resultId = id;
            return ok;
        }

        public bool TrySelectCimSubstation(out Guid resultId, SelectCimSubstationOptions options)
        {
            var id = Guid.Empty;
            var ok = Wait(this.TrySelectCimSubstationAsync(g => id = g, options));
            resultId = id;
            return ok;
        }

        /// <summary>
        /// The item stays null unless the callback supplies one.
        /// </summary>
        public bool TrySelectVarKey(out VarKeyPresentation resultItem, SelectVarKeyOptions options)
        {
            VarKeyPresentation item = null;
            var ok = Wait(this.TrySelectVarKeyAsync(v => item = v, options));
            resultItem = item;
            return ok;
        }

        /// <summary>
        /// The overview forms return nothing and only block until the overview dialog finishes.
        /// </summary>
        public void ShowOverviewModal(DocumentOverviewOptions options, DialogOptions? dialogOptions = null)
            => Wait(this.ShowOverviewAsync(options, dialogOptions));

        public void ShowOverviewModal(Guid globalDocId, object documentContext = null, DocumentType docType = DocumentType.Undefined)
            => Wait(this.ShowOverviewAsync(globalDocId, documentContext, docType));

        public void ShowOverviewModal(VarKey docFactoryId, VarKey docId, object documentContext = null)
            => Wait(this.ShowOverviewAsync(docFactoryId, docId, documentContext));

        /// <summary>
        /// Returns the edit dialog's result once it has closed.
        /// </summary>
        public bool EditObjectModal(object dataObject, PropertyGridEditorOptions options, DialogOptions? dialogOptions = null)
            => Wait(this.EditObjectAsync(dataObject, options, dialogOptions));

        #endregion Synchronous forms
    }
}
