/*
 * A dropdown selector for strings whose value can also be typed in directly. OnParametersSet maps
 * the bound Value to the matching Data entry, or wraps it in a new item when nothing matches, so
 * typed text still shows as the selection. Typed text collects in _inputVal and is sent through
 * ValueChanged only when the input loses focus, and Enter reaches that point by blurring the
 * element through JS interop. After the first render a JS check decides whether the popup opens
 * upwards, which switches the corner rounding of the control and its button.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridInputSelector : SelectorBase<string> {
  [Inject]
  public IJsInterop JsInterop { get; set; } = null!;

  [Parameter]
  public bool Enabled { get; set; } = true;

  /// <summary>
  /// Passed to the popup as its Id and to IsOutOfBounds, so the overflow check looks up the element
  /// the popup renders with this id.
  /// </summary>
  private readonly Guid _id = Guid.NewGuid();
  /// <summary>
  /// Text typed since the last commit. Empty means nothing is pending, so losing focus without
  /// typing raises no ValueChanged.
  /// </summary>
  private string _inputVal = string.Empty;
  private bool _shouldOpenUpwards;

  /// <summary>
  /// When the popup opens upwards the control rounds its bottom corners so the popup joins it from
  /// above, otherwise its top corners. A closed dropdown uses plain "rounded" instead.
  /// </summary>
  private string? ControlRounding => _shouldOpenUpwards ? "rounded-b" : "rounded-t";
  private string? ButtonRounding => _shouldOpenUpwards ? "rounded-br" : "rounded-tr";

  protected override void OnParametersSet() {
    var value = Value;
    if (value == null) {
      SelectedItem = null;
      return;
    }

    // SingleOrDefault throws InvalidOperationException if Data holds more than one item with this
    // value.
    var tvItem = Data.SingleOrDefault(x => x.Value.Equals(value));
    // Example: Value "abc" with no "abc" entry in Data gives a new item whose Value is "abc", so a
    // typed value stays selected even though it is not in the list.
    SelectedItem = tvItem ?? new TextValueItem<string> { Value = value };
  }

  protected override async Task OnAfterRenderAsync(bool firstRender) {
    // Measured once only, and no StateHasChanged follows, so the new direction is used from the
    // next render that something else triggers.
    if (!firstRender) return;
    _shouldOpenUpwards = await JsInterop.IsOutOfBounds(_id.ToString());
  }

  private void OnInput(ChangeEventArgs args) {
    // Only string payloads are taken; anything else leaves the pending text as it was.
    if (args.Value is not string newString) return;
    _inputVal = newString;
  }

  private async Task UpdateValue() {
    // Guards against empty commits, e.g. tabbing through the field without typing.
    if (string.IsNullOrEmpty(_inputVal)) return;

    await ValueChanged.InvokeAsync(_inputVal);
    // Cleared after the callback so a later focus loss without new typing does not send the same
    // text again.
    _inputVal = string.Empty;
  }

  private async Task OnFocusOut() => await UpdateValue();

  private async Task OnKeyPress(KeyboardEventArgs args) {
    switch (args.Code) {
      case "Enter":
      case "NumpadEnter":
        // Enter commits nothing itself. It calls JsInterop.Blur, and the commit happens in
        // OnFocusOut if focus leaves the input, so Enter and clicking away share one path.
        await JsInterop.Blur();
        break;
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "flex static w-[296px] text-text-color");

    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "class",
      "flex h-8 pl-4.5 w-full justify-between bg-property-grid-input-bg " +
      (IsDropdownOpen ? ControlRounding : "rounded") + " group");

    builder.OpenElement(4, "input");
    builder.AddAttribute(5, "type", "text");
    // Shows the bound Value, not _inputVal, so the text reverts to the parent's value after every
    // render.
    builder.AddAttribute(6, "value", Value);
    builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
    builder.AddAttribute(8, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusOut));
    builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
    builder.AddAttribute(10, "disabled", !Enabled);
    // The input stays hidden until the group is hovered or the input is focused. The peer class
    // lets the label next to it hide while the input has focus.
    builder.AddAttribute(11, "class",
      "bg-transparent outline-none w-full hidden\n                      hover:bg-button-flat-hover-color \n                      group-hover:block \n                      focus:block \n                      peer");
    builder.CloseElement();
    builder.AddMarkupContent(12, "\n\n        ");

    builder.OpenElement(13, "div");
    builder.AddAttribute(14, "class",
      "flex flex-grow items-center truncate text-base cursor-pointer\n                    group-hover:hidden\n                    peer-focus:hidden");
    // Clicking the label opens the list only when Enabled. The button below sets the flag
    // unconditionally, but that button is disabled whenever Enabled is false.
    builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsDropdownOpen = Enabled; }));
    if (SelectedItem != null) {
      builder.OpenElement(16, "span");
      builder.AddAttribute(17, "class", "truncate");
      builder.AddContent(18, SelectedItem.Text);
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.AddMarkupContent(19, "\n\n        ");

    builder.OpenElement(20, "button");
    builder.AddAttribute(21, "class",
      "flex justify-center items-center \n                           h-full min-w-[50px] max-w-[50px]\n                           " +
      (IsDropdownOpen ? ButtonRounding : "rounded-r") +
      "\n                           bg-property-grid-button-bg\n                           active:bg-property-grid-button-active-bg\n                           hover:bg-property-grid-button-hover-bg\n                           disabled:bg-property-grid-button-disabled-bg\n                           focus:outline-none");
    builder.AddAttribute(22, "disabled", !Enabled);
    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsDropdownOpen = true; }));
    builder.OpenComponent<BelbenoSvgIcon>(24);
    builder.AddComponentParameter(25, "class", "fill-svg-fill");
    builder.AddComponentParameter(26, "Icon", BelbenoSvgIcons.ArrowDown);
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
    builder.AddMarkupContent(27, "\n\n    ");

    builder.OpenElement(28, "div");
    // A full-screen layer shown only while open, so a click anywhere outside the popup closes it.
    builder.AddAttribute(29, "class", "fixed " + (IsDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0");
    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsDropdownOpen = false; }));
    builder.CloseElement();
    builder.AddMarkupContent(31, "\n\n    ");

    builder.OpenComponent<PropertyGridSelectorPopup<string>>(32);
    builder.AddComponentParameter(33, "Id", _id);
    builder.AddComponentParameter(34, "Items", InnerData);
    builder.AddComponentParameter(35, "ShouldOpenUpwards", _shouldOpenUpwards);
    builder.AddComponentParameter(36, "Visible", IsDropdownOpen);
    builder.AddComponentParameter(37, "SelectedItem", SelectedItem);
    builder.AddComponentParameter(38, "SelectItem",
      EventCallback.Factory.Create<TextValueItem<string>>(this, SelectItem));
    builder.CloseComponent();

    builder.CloseElement();
  }
}
