/*
 * Declares calls that show toasts at three levels and await modal dialogs. Toasts return nothing.
 * Each dialog takes its own model, and apart from alerts and plain confirms it returns a tuple
 * whose Confirmed flag tells whether the accompanying text, password, toggle or selected index
 * should be used.
 */
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Belbeno.Oik.Webadmin.Models;
using Telerik.Blazor.Components;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces.CfsDefs;

namespace Belbeno.Oik.Webadmin.Interfaces
{
    public interface IPopupService
    {
        void ShowToast(string text);
        void ShowToastError(string text);
        void ShowToastWarning(string text);
        Task AlertAsync(AlertDialogModel model);
        Task<bool> ConfirmAsync(ConfirmDialogModel model);
        Task<(bool Confirmed, bool ExtraToggled)> ConfirmWithExtraToggleAsync(ConfirmDialogModel model);
        Task<(bool Confirmed, string Result)> PromptAsync(PromptDialogModel model);
        Task<(bool Confirmed, string Result)> MultilinePromptAsync(MultilinePromptDialogModel model);
        Task<(bool Confirmed, string Password)> SetPasswordAsync(SetPasswordDialogModel model);
        Task<(bool Confirmed, int SelectedIndex)> SelectAsync(SelectDialogModel model);
    }
}
