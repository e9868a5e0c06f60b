/*
 * Renders a styled login text box that two-way binds Value, raises OnFocusIn on focus and, for
 * password inputs, adds an eye icon that toggles whether the text is shown. Unmatched parent
 * attributes are splatted onto the inner input, while their class entry is applied to the outer
 * wrapper through ExtraClasses. The captured element reference lets the parent move focus with
 * FocusAsync once the component has rendered.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class LoginInput : ComponentBase
{
  private ElementReference _ref;

  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenElement(0, "div");
    __builder.AddAttribute(1, "class", ExtraClasses);
    __builder.OpenElement(2, "div");
    __builder.AddAttribute(3, "class", "w-full h-full px-7 rounded-sm relative\n              flex justify-end items-center\n              has-[:focus]:border hover:border border-toggle-active-bg\n              text-toggle-active-bg bg-[#242424ff] group");

    __builder.OpenElement(4, "input");
    __builder.AddAttribute(5, "type", InnerInputType);
    // Attributes written after this splat win over same-named entries from AdditionalAttributes,
    // so the caller's value, oninput, placeholder and class are replaced on the input, while a
    // caller-supplied type would override InnerInputType.
    __builder.AddMultipleAttributes(6, AdditionalAttributes);
    __builder.AddAttribute(7, "value", Value);
    __builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChanged));
    __builder.AddAttribute(9, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocusIn));
    __builder.AddAttribute(10, "placeholder", Placeholder);
    __builder.AddAttribute(11, "class", "bg-transparent outline-none w-full h-full \n                  placeholder:italic placeholder-toggle-active-bg\n                  login-autofill peer");
    __builder.AddElementReferenceCapture(12, value => _ref = value);
    __builder.CloseElement();

    // The toggle is rendered only when the requested type is password.
    if (InputType == "password")
    {
      // Show/hide password toggle
      __builder.OpenElement(13, "div");
      __builder.AddAttribute(14, "class", "absolute w-8 h-8 right-7 hidden \n                  group-hover:flex peer-focus:flex ");
      // Flipping _showPassword rerenders the component, switching InnerInputType between text and
      // password and swapping EyeIcon.
      __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showPassword = !_showPassword));
      __builder.OpenComponent<BelbenoSvgIcon>(16);
      __builder.AddComponentParameter(17, "class", "fill-toggle-active-bg");
      __builder.AddComponentParameter(18, "Icon", EyeIcon);
      __builder.CloseComponent();
      __builder.CloseElement();
    }

    __builder.CloseElement();
    __builder.CloseElement();
  }

  /// <summary>
  /// Value bind with two-way.
  /// </summary>
  [Parameter]
  public string Value { get; set; } = string.Empty;

  [Parameter]
  public EventCallback<string> ValueChanged { get; set; }

  [Parameter]
  public EventCallback OnFocusIn { get; set; }

  /// <summary>
  /// html input type
  /// </summary>
  [Parameter]
  public string InputType { get; set; } = "text";

  private bool _showPassword;
  /// <summary>
  /// For password inputs the effective type follows _showPassword; any other InputType is passed
  /// through unchanged.
  /// </summary>
  private string InnerInputType => InputType == "password" ?
    (_showPassword ? "text" : "password") : InputType;

  /// <summary>
  /// The closed eye is shown while the password text is visible.
  /// </summary>
  private IBelbenoSvgIcon EyeIcon =>
    _showPassword
    ? BelbenoSvgIcons.EyeClosed
    : BelbenoSvgIcons.EyeOpen;

  private async Task OnValueChanged(ChangeEventArgs e)
  {
    // Value is updated locally before the parent is notified, so the box keeps the typed text even
    // if the parent does not bind it back; a null event value becomes an empty string.
    Value = e.Value?.ToString() ?? string.Empty;
    await ValueChanged.InvokeAsync(Value);
  }

  [Parameter(CaptureUnmatchedValues = true)]
  public Dictionary<string, object>? AdditionalAttributes { get; set; }

  /// <summary>
  /// Css classes given by the parent, applied to the outer container.
  /// </summary>
  private string ExtraClasses
  {
    get
    {
      // Returns the caller's class attribute as text, or an empty string when there are no extra
      // attributes or no class entry.
      if (AdditionalAttributes is not null &&
        AdditionalAttributes.TryGetValue("class", out object? classes))
        return classes.ToString() ?? string.Empty;
      else
        return string.Empty;
    }
  }

  [Parameter] public string Placeholder { get; set; } = string.Empty;

  /// <summary>
  /// _ref is assigned during rendering, so this is meant to be called after the component has
  /// rendered.
  /// </summary>
  public async Task FocusAsync() => await _ref.FocusAsync();
}
