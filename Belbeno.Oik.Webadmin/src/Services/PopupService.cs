/*
 * Turns toast and dialog requests into event-bus messages for whichever components subscribe to
 * them. Toasts go through Publish, which does not wait for async handlers. Dialogs go through
 * PublishAndWait, and their results are then read back from the same model object. The handling
 * component must therefore set IsConfirmed, Value or SelectedIdx on the model before its handler's
 * task completes. With no subscriber, the model's initial values are returned.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Services;

public class PopupService : IPopupService
{
    private readonly IEventBus _eventBus;

    public PopupService(IEventBus eventBus)
    {
        _eventBus = eventBus;
    }

    public void ShowToast(string text)
    {
        _eventBus.Publish(new ToastEvent(text, ToastEvent.ToastType.Message));
    }

    public void ShowToastError(string text)
    {
        _eventBus.Publish(new ToastEvent(text, ToastEvent.ToastType.Error));
    }

    public void ShowToastWarning(string text)
    {
        _eventBus.Publish(new ToastEvent(text, ToastEvent.ToastType.Warning));
    }

    public async Task AlertAsync(AlertDialogModel model)
    {
        await _eventBus.PublishAndWait(model);
    }

    public async Task<bool> ConfirmAsync(ConfirmDialogModel model)
    {
        // The returned value is whatever the handler left in the model once the awaited publish
        // finishes.
        await _eventBus.PublishAndWait(model);
        return model.IsConfirmed;
    }

    public async Task<(bool Confirmed, bool ExtraToggled)> ConfirmWithExtraToggleAsync(ConfirmDialogModel model)
    {
        await _eventBus.PublishAndWait(model);
        return (model.IsConfirmed, model.ExtraToggleValue);
    }

    public async Task<(bool Confirmed, string Result)> PromptAsync(PromptDialogModel model)
    {
        await _eventBus.PublishAndWait(model);
        return (model.IsConfirmed, model.Value);
    }

    public async Task<(bool Confirmed, string Result)> MultilinePromptAsync(MultilinePromptDialogModel model)
    {
        await _eventBus.PublishAndWait(model);
        return (model.IsConfirmed, model.Value);
    }

    public async Task<(bool Confirmed, string Password)> SetPasswordAsync(SetPasswordDialogModel model)
    {
        await _eventBus.PublishAndWait(model);
        return (model.IsConfirmed, model.Value);
    }

    /// <summary>
    /// SelectedIdx is returned as set by the handler, even when the dialog was not confirmed.
    /// </summary>
    public async Task<(bool Confirmed, int SelectedIndex)> SelectAsync(SelectDialogModel model)
    {
        await _eventBus.PublishAndWait(model);
        return (model.IsConfirmed, model.SelectedIdx);
    }
}
