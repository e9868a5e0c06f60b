/*
 * Shows a modal dialog for picking one string from a list whenever a SelectDialogModel is
 * published on the event bus, and passes the choice back through that same model. Open turns the
 * model's strings into text/value items, preselects the first, opens the popup and returns a task
 * that finishes only when a local close handler runs. OK, Cancel, Enter, Escape and the popup
 * hiding itself all go through the OnClose event. That event's handler writes IsConfirmed and
 * SelectedIdx into the model, detaches itself, hides the dialog and completes the task.
 * OnInitialized subscribes to the bus and Dispose unsubscribes.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Belbeno.Oik.Webadmin.Components;

public class DialogSelect : ComponentBase, IDisposable
{
    private SelectDialogModel? _model;
    private bool _isOpen;
    private List<TextValueItem<string>>? _items;
    private string? _selectedItem;

    [Inject] private IEventBus EventBus { get; set; } = default!;

    /// <summary>
    /// The setter skips unchanged values, and each real change calls StateHasChanged so the popup
    /// appears or disappears.
    /// </summary>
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
    /// Holds the close handler of the Open call that is still pending. It is null while no dialog
    /// is waiting, so OnOk and OnCancel then do nothing.
    /// </summary>
    private event Action<bool>? OnClose;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until Open has filled the model and items and set IsOpen.
        if (!IsOpen || _model == null || _items == null) return;

        builder.OpenComponent<PopupWindow>(0);
        builder.AddComponentParameter(1, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddComponentParameter(2, "Title", _model.Content);
        builder.AddComponentParameter(3, "Visible", IsOpen);
        // A hide reported by the popup is treated as a cancel first, so the pending task still
        // completes. OnClosed already sets IsOpen to false, which makes the assignment after it a
        // no-op.
        builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { if (!value) OnCancel(); IsOpen = value; }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PropertyGridSelector<string>>(6);
            content.AddComponentParameter(7, "Data", _items);
            content.AddComponentParameter(8, "class", "mb-4.5");
            content.AddComponentParameter(9, "Value", _selectedItem);
            // Only the local selection changes here; the model is written when the dialog closes.
            content.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedItem = value));
            content.CloseComponent();
            content.AddMarkupContent(11, "\n\n  ");
            content.OpenElement(12, "div");
            content.AddAttribute(13, "class", "flex justify-end");
            content.OpenComponent<ButtonPopupIcon>(14);
            content.AddComponentParameter(15, "class", "mr-2");
            content.AddComponentParameter(16, "Icon", BelbenoSvgIcons.Ok);
            content.AddComponentParameter(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
            content.AddComponentParameter(18, "Label", L.Button__Ok);
            content.CloseComponent();
            content.AddMarkupContent(19, "\n    ");
            content.OpenComponent<ButtonPopupCancel>(20);
            content.AddComponentParameter(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            content.AddComponentParameter(22, "Label", L.Button__Cancel);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        EventBus.Subscribe<SelectDialogModel>(Open);
    }

    /// <summary>
    /// The returned task completes on close, after which the caller reads IsConfirmed and
    /// SelectedIdx from the model.
    /// </summary>
    private Task Open(SelectDialogModel model)
    {
        var tcs = new TaskCompletionSource();

        _model = model;
        _items = _model.Items.Select(x => new TextValueItem<string> {Text = x, Value = x}).ToList();
        // Preselects the first item, or null when Items is empty.
        _selectedItem = _items.FirstOrDefault()?.Value;

        IsOpen = true;

        void OnClosed(bool isConfirmed)
        {
            model.IsConfirmed = isConfirmed;
            // IndexOf returns the first match, so with Items ["a","b","a"] and "a" selected the
            // result is 0. A null or empty selection gives -1.
            model.SelectedIdx = !string.IsNullOrEmpty(_selectedItem) ? _model.Items.IndexOf(_selectedItem) : -1;

            // Detaching before completing keeps a later OK or Cancel from writing into this
            // finished model or calling SetResult a second time, which would throw.
            OnClose -= OnClosed;
            IsOpen = false;
            tcs.SetResult();
        }

        OnClose += OnClosed;

        return tcs.Task;
    }

    private void OnOk() => OnClose?.Invoke(true);

    private void OnCancel() => OnClose?.Invoke(false);

    /// <summary>
    /// e.Code names the physical key; keys other than these three are ignored.
    /// </summary>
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

    /// <summary>
    /// Removes Open from the bus so it is no longer called on a disposed component.
    /// </summary>
    public void Dispose()
    {
        EventBus.Unsubscribe<SelectDialogModel>(Open);
    }
}
