/*
 * A numeric spin box for a generic numeric TItem. It puts decrement and increment buttons around a
 * number input, and the input shows a formatted label until it is hovered or focused. The
 * constructor picks an IGenericNumberParser for TItem's underlying type and seeds MinValue,
 * MaxValue and Step from it, and any of these the parent passes later replace the seeds. Typed
 * values and button steps both go through the parser and the range check, so only values inside
 * MinValue..MaxValue reach ValueChanged. After the first render a JS hook is attached to the input
 * by its id to block non-numeric input, and DisposeAsync removes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Models.PropertyGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridNumericInput<TItem> : ComponentBase, IAsyncDisposable {
  /// <summary>
  /// Used both as the input's element id and as the key for attaching and removing the JS input
  /// filter, so both calls must use the same string.
  /// </summary>
  private readonly Guid _id = Guid.NewGuid();
  /// <summary>
  /// Chosen once per instance in the constructor, because TItem cannot change.
  /// </summary>
  private readonly IGenericNumberParser<TItem> _parser;

  [Inject]
  public IJsInterop JsInterop { get; set; } = null!;

  [Parameter]
  [EditorRequired]
  public TItem? Value { get; set; }

  [Parameter]
  public EventCallback<TItem> ValueChanged { get; set; }

  [Parameter]
  public TItem? MinValue { get; set; }

  [Parameter]
  public TItem? MaxValue { get; set; }

  [Parameter]
  public TItem? Step { get; set; }

  [Parameter]
  public bool Enabled { get; set; } = true;

  [Parameter]
  public string Units { get; set; } = string.Empty;


  /// <summary>
  /// Collects every attribute that matches no parameter, though only "class" is read here, for the
  /// outer div.
  /// </summary>
  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  private string? ExtraClasses {
    get {
      if (AdditionalAttributes is null) return string.Empty;
      // A missing dictionary or missing "class" key gives an empty class list instead of null.
      if (!AdditionalAttributes.TryGetValue("class", out object? custom)) return string.Empty;
      return custom.ToString() ?? string.Empty;
    }
  }

  /// <summary>
  /// Example: Value 5 with Units "ms" gives "5 ms". Empty Units gives "5", and a null Value with
  /// Units "ms" gives " ms".
  /// </summary>
  private string Label => !string.IsNullOrEmpty(Units)
    ? $"{Value} {Units}"
    : $"{Value}";

  /// <summary>
  /// Runs before Blazor assigns parameters, so these values act only as defaults for parameters the
  /// parent leaves out.
  /// </summary>
  public PropertyGridNumericInput() {
    _parser = SelectParser();
    MinValue = _parser.MinValue;
    MaxValue = _parser.MaxValue;
    Step = _parser.MinimalStep;
  }

  protected override async Task OnAfterRenderAsync(bool firstRender) {
    if (!firstRender) return;
    await JsInterop.PreventNonNumericInput(_id: $"{_id}");
  }
  #region Methods

  private async Task OnValueChanged(ChangeEventArgs args) {
    // Input change events carry the text as a string, and anything else is ignored.
    if (args.Value is not string newString) return;
    // Unparsable or out-of-range text raises no callback, so the parent keeps its last valid
    // value.
    if (!_parser.TryParse(newString, out TItem? newValue) ||
        !_parser.ValueFitConstrains(newValue, MinValue, MaxValue)) return;

    await ValueChanged.InvokeAsync(newValue);
  }

  private async Task OnIncrease() {
    // Steps are not clamped. With Value 9, Step 2 and MaxValue 10, StepUp gives 11, which fails
    // the range check, so the click does nothing and the value stays 9.
    var newValue = _parser.StepUp(Value ?? default!, Step);
    if (!_parser.ValueFitConstrains(newValue, MinValue, MaxValue)) return;
    await ValueChanged.InvokeAsync(newValue);
  }

  private async Task OnDecrease() {
    // Mirrors OnIncrease, so a step below MinValue is likewise dropped rather than set to the
    // bound.
    var newValue = _parser.StepDown(Value ?? default!, Step);
    if (!_parser.ValueFitConstrains(newValue, MinValue, MaxValue)) return;
    await ValueChanged.InvokeAsync(newValue);
  }

  private static IGenericNumberParser<TItem> SelectParser() {
    // Unwrapping Nullable lets int? and int share IntParser, and so on for the other types.
    Type? nullableType = Nullable.GetUnderlyingType(typeof(TItem));
    Type baseType = nullableType ?? typeof(TItem);

    // Only these seven types are accepted. Any other, such as double, throws here and so from the
    // constructor, which stops the component from being created.
    if (baseType == typeof(Byte)) return new ByteParser<TItem>();
    if (baseType == typeof(Int16)) return new ShortParser<TItem>();
    if (baseType == typeof(UInt32)) return new UintParser<TItem>();
    if (baseType == typeof(Int32)) return new IntParser<TItem>();
    if (baseType == typeof(Int64)) return new LongParser<TItem>();
    if (baseType == typeof(float)) return new FloatParser<TItem>();
    if (baseType == typeof(decimal)) return new DecimalParser<TItem>();

    throw new ArgumentException($"Value type <{nullableType?.Name}> not supported by component");
  }

  #endregion

  public async ValueTask DisposeAsync() {
    // Disposal can run after the JS connection is gone, so a JSDisconnectedException is ignored
    // instead of failing teardown.
    try { await JsInterop.PreventNonNumericInput(_id: $"{_id}", remove: true); } catch (JSDisconnectedException _) {}
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    // The {0} slot takes the corner rounding, "rounded-l" for the left button and "rounded-r" for
    // the right.
    const string buttonClasses =
      "flex justify-center items-center \n                     h-8 w-[50px] max-w-[50px]\n                     {0}\n                     bg-property-grid-button-bg\n                     active:bg-property-grid-button-active-bg\n                     hover:bg-property-grid-button-hover-bg\n                     disabled:bg-property-grid-button-disabled-bg\n                     focus:outline-none";

    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", ExtraClasses);

    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "class", "flex justify-between w-full bg-property-grid-input-bg rounded ");

    builder.OpenElement(4, "button");
    builder.AddAttribute(5, "class", string.Format(buttonClasses, "rounded-l"));
    builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDecrease));
    builder.AddAttribute(7, "disabled", !Enabled);
    builder.OpenComponent<BelbenoSvgIcon>(8);
    builder.AddComponentParameter(9, "class", "fill-svg-fill w-full h-full");
    builder.AddComponentParameter(10, "Icon", BelbenoSvgIcons.ArrowLeft);
    builder.CloseComponent();
    builder.CloseElement();
    builder.AddMarkupContent(11, "\n\n    ");

    builder.OpenElement(12, "div");
    builder.AddAttribute(13, "class", "flex flex-grow hover:bg-property-grid-button-hover-bg group text-text-color");

    builder.OpenElement(14, "input");
    // Hidden until the group is hovered or the input is focused. The peer class hides the label
    // while the input has focus.
    builder.AddAttribute(15, "class",
      "bg-transparent outline-none text-center w-full\n                    hidden group-hover:block focus:block peer");
    builder.AddAttribute(16, "id", _id);
    builder.AddAttribute(17, "value", Value);
    builder.AddAttribute(18, "type", "number");
    // The min and max attributes only inform the browser's number input. OnValueChanged still
    // checks the range on the server side.
    builder.AddAttribute(19, "min", MinValue);
    builder.AddAttribute(20, "max", MaxValue);
    builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChanged));
    builder.AddAttribute(22, "disabled", !Enabled);
    builder.CloseElement();
    builder.AddMarkupContent(23, "\n\n      ");

    builder.OpenElement(24, "div");
    builder.AddAttribute(25, "class",
      "w-full h-full truncate content-center text-center\n                  group-hover:hidden\n                  peer-focus:hidden");
    builder.OpenElement(26, "span");
    builder.AddContent(27, Label);
    builder.CloseElement();
    builder.CloseElement();

    builder.CloseElement();
    builder.AddMarkupContent(28, "\n\n    ");

    builder.OpenElement(29, "button");
    builder.AddAttribute(30, "class", string.Format(buttonClasses, "rounded-r"));
    builder.AddAttribute(31, "disabled", !Enabled);
    builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnIncrease));
    builder.OpenComponent<BelbenoSvgIcon>(33);
    builder.AddComponentParameter(34, "class", "fill-svg-fill w-full h-full");
    builder.AddComponentParameter(35, "Icon", BelbenoSvgIcons.ArrowRight);
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
    builder.CloseElement();
  }
}
