/*
 * Shows a modal dialog that asks for a password twice whenever a SetPasswordDialogModel is
 * published on the event bus. Open clears both fields, opens the popup, flags the first input for
 * focus after the next render, and returns a task that a local close handler completes. OK closes
 * the dialog only when the password is non-empty and both entries match; otherwise it shows an
 * error toast and the dialog stays open. On close the handler writes IsConfirmed and the entered
 * value into the model, wipes both fields, detaches itself, hides the dialog and completes the
 * task. The bus subscription is made in OnInitialized and removed in Dispose(bool).
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Belbeno.Oik.Webadmin.Components;

public class DialogSetPassword : OikComponent
{
    private SetPasswordDialogModel? _model;
    private bool _isOpen;
    
    /// <summary>
    /// The two bound input values are cleared both on open and on close, so text typed in one
    /// dialog never shows up in the next.
    /// </summary>
    private string _confirmValue = string.Empty;
    private string _value = string.Empty;
    /// <summary>
    /// Set by Open and consumed once by OnAfterRenderAsync.
    /// </summary>
    private bool _shouldFocus;
    /// <summary>
    /// Captured when the popup content renders; used to focus the first password input.
    /// </summary>
    private PopupInput? _passwordRef;

    [Inject] private IEventBus EventBus { get; set; } = default!;

    private bool IsOpen
    {
        get => _isOpen;
        set
        {
            if (_isOpen == value) return;

            _isOpen = value;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Holds the close handler of the Open call that is still pending, or null when none is
    /// waiting.
    /// </summary>
    private event Action<bool>? OnClose;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen || _model == null) return;

        builder.OpenComponent<PopupWindow>(0);
        builder.AddComponentParameter(1, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddComponentParameter(2, "Title", L.Input__Password);
        builder.AddComponentParameter(3, "Visible", IsOpen);
        // A hide while a handler is pending counts as a cancel, and that path sets IsOpen to false
        // itself. With no handler pending, IsOpen simply follows the reported value.
        builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { if (!value && OnClose != null) OnCancel(); else IsOpen = value; }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "flex flex-col text-xs mb-1");
            content.OpenElement(8, "span");
            content.AddContent(9, _model.Content);
            content.CloseElement();
            // The username line is rendered only when the model carries a non-empty name.
            if (!string.IsNullOrEmpty(_model.Username))
            {
                content.OpenElement(10, "span");
                content.AddAttribute(11, "class", "italic text-button-color");
                content.AddContent(12, _model.Username);
                content.CloseElement();
            }
            content.CloseElement();
            content.AddMarkupContent(13, "\n\n  ");
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "mb-4");
            content.OpenComponent<PopupInput>(16);
            content.AddComponentParameter(17, "class", "h-6 w-full mb-1");
            content.AddComponentParameter(18, "Type", "password");
            content.AddComponentParameter(19, "Placeholder", L.Input__Password);
            content.AddComponentParameter(20, "Value", _value);
            content.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _value = value));
            // Stores the first input's instance so focus can be moved to it after rendering.
            content.AddComponentReferenceCapture(22, reference => _passwordRef = (PopupInput)reference);
            content.CloseComponent();
            content.AddMarkupContent(23, "\n\n    ");
            content.OpenComponent<PopupInput>(24);
            content.AddComponentParameter(25, "class", "h-6 w-full");
            content.AddComponentParameter(26, "Type", "password");
            content.AddComponentParameter(27, "Placeholder", L.Input__ConfirmPassword);
            content.AddComponentParameter(28, "Value", _confirmValue);
            content.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _confirmValue = value));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(30, "\n\n  ");
            content.OpenElement(31, "div");
            content.AddAttribute(32, "class", "flex justify-end");
            content.OpenComponent<ButtonPopupIcon>(33);
            content.AddComponentParameter(34, "class", "mr-2");
            content.AddComponentParameter(35, "Icon", BelbenoSvgIcons.Ok);
            content.AddComponentParameter(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
            content.AddComponentParameter(37, "Label", L.Button__Ok);
            content.CloseComponent();
            content.AddMarkupContent(38, "\n    ");
            content.OpenComponent<ButtonPopupCancel>(39);
            content.AddComponentParameter(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            content.AddComponentParameter(41, "Label", L.Button__Cancel);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        EventBus.Subscribe<SetPasswordDialogModel>(Open);
    }

    /// <summary>
    /// Runs after every render but acts once per Open. The flag is cleared before awaiting, so a
    /// render that happens during FocusAsync does not focus again. The null-forgiving operator
    /// relies on the popup content having rendered and captured the first input.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_shouldFocus) return;

        _shouldFocus = false;
        await _passwordRef!.FocusAsync();
    }

    /// <summary>
    /// The returned task completes on close, after which the caller reads IsConfirmed and Value
    /// from the model.
    /// </summary>
    private Task Open(SetPasswordDialogModel model)
    {
        var tcs = new TaskCompletionSource();

        _model = model;
        _value = string.Empty;
        _confirmValue = string.Empty;

        IsOpen = true;
        _shouldFocus = true;

        void OnClosed(bool isConfirmed)
        {
            model.IsConfirmed = isConfirmed;
            // The value is copied before the fields are wiped. On cancel the model still receives
            // whatever was typed.
            model.Value = _value;

            _value = string.Empty;
            _confirmValue = string.Empty;

            // Detaching before completing stops a later close from reaching this model and from
            // calling SetResult twice.
            OnClose -= OnClosed;
            IsOpen = false;
            tcs.SetResult();
        }

        OnClose += OnClosed;

        return tcs.Task;
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Code)
        {
            case "Enter":
            case "NumpadEnter":
                OnOk();
                break;
            case "Escape":
                OnCancel();
                break;
        }
    }

    private void OnOk()
    {
        // "abc"/"abc" passes. ""/"" is rejected as empty and "abc"/"abd" as a mismatch; both show
        // the same toast and leave the dialog open.
        if (string.IsNullOrEmpty(_value) || _value != _confirmValue)
        {
            PopupService.ShowToastError(L.Error__PasswordsDoNotMatch);
            return;
        }

        OnClose?.Invoke(true);
    }

    private void OnCancel() => OnClose?.Invoke(false);

    /// <summary>
    /// Removes Open from the bus so it is no longer called on a disposed component.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        EventBus.Unsubscribe<SetPasswordDialogModel>(Open);
    }
}
