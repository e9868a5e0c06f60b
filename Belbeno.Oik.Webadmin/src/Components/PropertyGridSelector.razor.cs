/*
 * A generic dropdown selector for a property grid whose popup matches the width of the control.
 * OnParametersSet maps Value to the Data entry with an equal value, or to a new item that carries
 * just the value. After each render it reads the control's width by _id until it gets a nonzero
 * result. It then sizes the popup, found by _popupId, to that width, asks JS whether the popup
 * overflows so it can open upwards, and renders again so the new direction shows.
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

public class PropertyGridSelector<TItem> : SelectorBase<TItem> {
  [Inject]
  public IJsInterop JsInterop { get; set; } = null!;

  [Parameter]
  public bool Enabled { get; set; } = true;

  private string? ControlRounding => _shouldOpenUpwards ? "rounded-b" : "rounded-t";
  private string? ButtonRounding => _shouldOpenUpwards ? "rounded-br" : "rounded-tr";

  /// <summary>
  /// Identifies the control wrapper whose width is measured.
  /// </summary>
  private Guid _id = Guid.NewGuid();
  /// <summary>
  /// Identifies the popup, which is resized and checked for overflow.
  /// </summary>
  private Guid _popupId = Guid.NewGuid();
  private bool _shouldOpenUpwards;
  /// <summary>
  /// Set once sizing has succeeded, so the JS calls stop on later renders.
  /// </summary>
  private bool _initiated;

  protected override void OnParametersSet() {
    var value = Value;
    if (value == null) {
      SelectedItem = null;
      return;
    }

    // SingleOrDefault throws InvalidOperationException if Data holds more than one item with this
    // value.
    var tvItem = Data.SingleOrDefault(x => x.Value.Equals(value));
    SelectedItem = tvItem ?? new TextValueItem<TItem> { Value = value };
  }

  protected override async Task OnAfterRenderAsync(bool firstRender) {
    // firstRender is ignored because the element can report zero width on early renders, for
    // example while hidden, so the check repeats until it succeeds.
    if (_initiated) return;

    decimal elementWidth = await JsInterop.GetElementWidth(_id: _id.ToString());
    // Zero width means not laid out yet, so _initiated stays false and the next render retries.
    if (elementWidth == decimal.Zero) return;

    _initiated = true;
    // The cast truncates, so a measured width of 295.6 sets the popup to 295.
    await JsInterop.SetElementWidth(_id: _popupId.ToString(),
      width: (int)elementWidth);
    // Checked after resizing, so the overflow test uses the popup's final width.
    _shouldOpenUpwards = await JsInterop.IsOutOfBounds(_id: _popupId.ToString());
    // Needed to render the new direction. It causes one more render, whose OnAfterRenderAsync
    // returns at once because _initiated is now true.
    StateHasChanged();
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", ExtraClasses);

    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "id", _id);
    builder.AddAttribute(4, "class", "flex static w-full max-h-full text-text-color");

    builder.OpenElement(5, "div");
    builder.AddAttribute(6, "class",
      "flex h-8 pl-4.5 w-full justify-between bg-property-grid-selector-bg " +
      (IsDropdownOpen ? ControlRounding : "rounded"));

    builder.OpenElement(7, "div");
    builder.AddAttribute(8, "class", "flex flex-grow items-center truncate text-base cursor-pointer");
    // Clicking the label opens the list only when Enabled, while the button below is disabled
    // instead.
    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsDropdownOpen = Enabled; }));
    if (SelectedItem != null) {
      builder.OpenElement(10, "span");
      builder.AddAttribute(11, "class", "truncate");
      builder.AddContent(12, SelectedItem.Text);
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.AddMarkupContent(13, "\n\n      ");

    builder.OpenElement(14, "button");
    builder.AddAttribute(15, "class",
      "flex justify-center items-center \n                                     h-full min-w-[50px] max-w-[50px]\n                                     " +
      (IsDropdownOpen ? ButtonRounding : "rounded-r") +
      "\n                                     bg-property-grid-button-bg\n                                     active:bg-property-grid-button-active-bg\n                                     hover:bg-property-grid-button-hover-bg\n                                     disabled:bg-property-grid-button-disabled-bg\n                                     focus:outline-none");
    builder.AddAttribute(16, "disabled", !Enabled);
    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsDropdownOpen = true; }));
    builder.OpenComponent<BelbenoSvgIcon>(18);
    builder.AddComponentParameter(19, "class", "fill-svg-fill");
    builder.AddComponentParameter(20, "Icon", BelbenoSvgIcons.ArrowDown);
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
    builder.AddMarkupContent(21, "\n\n    ");

    builder.OpenElement(22, "div");
    // A full-screen layer shown only while open, so clicking outside the popup closes it.
    builder.AddAttribute(23, "class", "fixed " + (IsDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0");
    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsDropdownOpen = false; }));
    builder.CloseElement();
    builder.AddMarkupContent(25, "\n\n    ");

    // The popup gets _popupId, which ties it to the width and overflow calls in
    // OnAfterRenderAsync.
    builder.OpenComponent<PropertyGridSelectorPopup<TItem>>(26);
    builder.AddComponentParameter(27, "Id", _popupId);
    builder.AddComponentParameter(28, "Items", InnerData);
    builder.AddComponentParameter(29, "ShouldOpenUpwards", _shouldOpenUpwards);
    builder.AddComponentParameter(30, "Visible", IsDropdownOpen);
    builder.AddComponentParameter(31, "SelectedItem", SelectedItem);
    builder.AddComponentParameter(32, "SelectItem",
      EventCallback.Factory.Create<TextValueItem<TItem>>(this, SelectItem));
    builder.CloseComponent();

    builder.CloseElement();
    builder.CloseElement();
  }
}
