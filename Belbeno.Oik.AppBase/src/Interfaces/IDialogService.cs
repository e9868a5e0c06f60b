/*
 * Shows a document as a dialog and returns a bool task. The view-context overload has no default
 * for prepareDialog, so calling it takes three arguments. The internal interface adds the dialog
 * genesis, the owner type and a close notification.
 */
using System;
using System.Threading.Tasks;

namespace AppBaseNs.Interfaces
{
    public interface IDialogService
    {
        Task<bool> ShowAsync(IDocument document, Action<IDialogProxy>? prepareDialog = null, Func<bool>? onOk = null);
        Task<bool> ShowAsync(IDocument document, object? viewContext, Action<IDialogProxy>? prepareDialog, Func<bool>? onOk = null);
        Task<bool> ShowAsync(IDocument document, string title);
    }

    internal interface IDialogServiceInternal : IDialogService
    {
        DialogGenesis DialogGenesis { get; }
        DocumentOwnerType DocumentOwnerType { get; }

        void OnCloseDialog(IDialogProxyInternal dialogProxy);
    }
}
