/*
 * Renders a toolbar combo that shows a label with the current selection and lets the user either
 * pick an entry from a dropdown or type a free value, which is reported through ValueChanged.
 * OnParametersSet maps the incoming Value to an entry. Typed text is buffered in _inputVal and
 * committed only when the box loses focus, and Enter forces that loss of focus through the JS
 * interop. IsDropdownOpen is shared by the toggle button, the full-screen overlay and the list,
 * and decides whether the list is visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Shared;

namespace Belbeno.Oik.Webadmin.Components;

public class ToolbarInputSelector : SelectorBase<string>
{
    [Inject]
    public IJsInterop JsInterop { get; set; } = null!;

    /// <summary>
    /// Holds the text typed since the last commit; it is kept apart from Value so keystrokes don't
    /// raise ValueChanged one by one.
    /// </summary>
    private string _inputVal = string.Empty;
    /// <summary>
    /// True while the text box has focus; it is set by the focusin handler and cleared in
    /// OnFocusOut, and only switches the left icon's fill class.
    /// </summary>
    private bool _isInputting = false;
    private string LeftIconFill => _isInputting ? "fill-button-pressed-color" : "fill-svg-fill";

    protected override void OnParametersSet()
    {
        // The selection is rebuilt each time the parent passes parameters; a null Value clears it.
        if (Value == null)
        {
            SelectedItem = null;
            return;
        }
        // SingleOrDefault throws if two Data entries share the same value, and yields null when
        // none matches.
        var selected = Data.SingleOrDefault(x => x.Value.Equals(Value));
        // When a typed value has no entry in Data, a new item carrying only Value is made so the
        // selection is kept; Text is not set here, so the label falls back to an empty name after
        // the dash.
        SelectedItem = selected ?? new() { Value = Value };
    }

    private void OnClick()
    {
        IsDropdownOpen = true;
    }

    private void OnOutsideClick()
    {
        IsDropdownOpen = false;
    }

    private void OnInput(ChangeEventArgs args)
    {
        // Only string payloads are buffered; anything else leaves the buffer unchanged.
        if (args.Value is not string strVal) return;
        _inputVal = strVal;
    }

    private async Task UpdateValue()
    {
        // An empty buffer means nothing was typed since the last commit, or everything was erased,
        // so nothing is raised and Value keeps its previous content; focusing and leaving without
        // typing changes nothing.
        if (string.IsNullOrEmpty(_inputVal))
        {
            return;
        }
        await ValueChanged.InvokeAsync(_inputVal);
        // Resetting after the callback means the same text is not committed again on the next
        // focus loss.
        _inputVal = string.Empty;
    }

    private async Task OnFocusOut()
    {
        // Reached both when the user clicks or tabs away and after OnKeyPress blurs the input, so
        // leaving the box and pressing Enter commit the same way.
        _isInputting = false;
        await UpdateValue();
    }

    private async Task OnKeyPress(KeyboardEventArgs args)
    {
        // Code names the physical key, so main and keypad Enter both match; the blur raises
        // onfocusout, and OnFocusOut performs the commit rather than this handler.
        if (args.Code is not ("Enter" or "NumpadEnter")) return;
        await JsInterop.Blur();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Feeds the list's CSS visibility, while the overlay below uses block or hidden from the
        // same flag.
        var dropdownState = IsDropdownOpen ? "visible" : "collapse";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "relative " + ExtraClasses);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class",
            "flex justify-between items-center h-8 w-full rounded bg-button-color group\n" +
            "                hover:bg-button-flat-hover-color\n" +
            "                disabled:bg-button-flat-disabled-color");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class",
            "flex flex-grow items-center h-full pr-1 rounded-l peer overflow-hidden\n" +
            "                    has-[:focus]:bg-button-flat-hover-color");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex justify-center items-center bg-transparent min-w-[38px] h-full");
        builder.OpenComponent<BelbenoSvgIcon>(8);
        builder.AddComponentParameter(9, "class", LeftIconFill);
        builder.AddComponentParameter(10, "Icon", BelbenoSvgIcons.ComboInput);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\n\n            ");

        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "type", "text");
        // The box displays the committed Value, not the buffer, so after a commit and re-render it
        // shows the new value.
        builder.AddAttribute(14, "value", Value);
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(16, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _isInputting = true; }));
        builder.AddAttribute(17, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
        builder.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
        // The input stays hidden until the group is hovered or it has focus; the label div below
        // hides under the same conditions via group-hover and peer-focus, so only one of the two
        // shows at a time.
        builder.AddAttribute(19, "class", "bg-transparent outline-none w-full hidden group-hover:block focus:block peer");
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n\n            ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class",
            "flex-grow text-start truncate\n" +
            "                    group-hover:hidden\n" +
            "                    peer-focus:hidden");
        builder.OpenElement(23, "span");
        builder.AddContent(24, Label);
        builder.CloseElement();
        // The dash and bold name appear only once something is selected.
        if (SelectedItem != null)
        {
            builder.AddMarkupContent(25, "<span> - </span>\n                    ");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "font-bold");
            builder.AddContent(28, SelectedItem.Text ?? "");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(29, "\n\n        ");

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class",
            "flex justify-center items-center rounded-r min-w-[30px] h-full\n" +
            "                       bg-button-color\n" +
            "                       hover:bg-button-flat-hover-color \n" +
            "                       focus:outline-none");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.OpenComponent<BelbenoSvgIcon>(34);
        builder.AddComponentParameter(35, "class", "fill-svg-fill");
        builder.AddComponentParameter(36, "Icon", BelbenoSvgIcons.ArrowDown);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(37, "\n\n        ");

        builder.OpenElement(38, "div");
        // A full-screen transparent layer beneath the list while it is open; any click outside the
        // list lands on it and closes the dropdown.
        builder.AddAttribute(39, "class", "fixed " + (IsDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0 z-10");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOutsideClick));
        builder.CloseElement();

        builder.AddMarkupContent(41, "\n\n        ");

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class",
            "absolute z-10 px-4 py-2 top-1 left-1 min-w-[inherit] w-max rounded\n" +
            "                            " + dropdownState + " \n" +
            "                            group-disabled:collapse shadow-[0_3px_6px_rgba(0,0,0,0.3)] bg-popup-bg");
        // Each entry's click passes its own item to SelectItem from the base class; the same
        // sequence numbers repeat on every iteration, as Blazor's diffing expects for content
        // built in a loop.
        foreach (var item in InnerData)
        {
            // The highlight compares references, so only the exact object held in SelectedItem is
            // marked.
            var selectedClass = ReferenceEquals(SelectedItem, item) ? "text-dropdown-selected-text-color" : "";
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class",
                "flex items-center \n" +
                "                                    h-[24px] cursor-pointer hover:text-dropdown-hover-text-color\n" +
                "                                    " + selectedClass);
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SelectItem(item)));
            builder.OpenElement(47, "span");
            builder.AddContent(48, item.Text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
