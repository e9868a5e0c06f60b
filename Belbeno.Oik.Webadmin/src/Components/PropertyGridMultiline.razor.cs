/*
 * Shows a multiline string as a one-line summary and edits it in a popup dialog. Trailing newlines
 * are dropped and the remaining ones become ", " for display. The button opens
 * PopupService.MultilinePromptAsync with the title and current value, and only a confirmed result
 * is raised through ValueChanged. The component keeps no copy of the value, so the summary changes
 * only after the parent writes the new value back to Value.
 */
using System.Threading.Tasks;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class PropertyGridMultiline : ComponentBase {
  [Inject]
  public IPopupService PopupService { get; set; } = null!;

  [Parameter]
  public string Value { get; set; } = string.Empty;

  [Parameter]
  public EventCallback<string> ValueChanged { get; set; }

  [Parameter]
  public string Title { get; set; } = string.Empty;

  [Parameter]
  public bool Enabled { get; set; } = true;

  /// <summary>
  /// Example: "a\nb\n\n" becomes "a\nb" after TrimEnd and then "a, b" after Replace.
  /// </summary>
  private string? ValueString => Value.TrimEnd('\n').Replace("\n", ", ");

  private async Task OnClick() {
    // The dialog starts from the current Value, so editing begins from the full multiline text,
    // not the summary.
    var data = new MultilinePromptDialogModel(Title, Value, "OK");
    var (success, value) = await PopupService.MultilinePromptAsync(data);
    // A cancelled dialog raises nothing and leaves the value as it was.
    if (!success) return;

    await ValueChanged.InvokeAsync(value);
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder) {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "flex static w-[296px] text-text-color");

    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "class", "flex h-8 pl-4.5 w-full justify-between bg-property-grid-selector-bg rounded");

    // This label has no click handler, so the button is the only way to open the editor.
    builder.OpenElement(4, "div");
    builder.AddAttribute(5, "class", "flex flex-grow items-center truncate text-base cursor-pointer");
    builder.OpenElement(6, "span");
    builder.AddAttribute(7, "class", "truncate");
    // The span truncates via CSS, so a long list is cut off in the grid.
    builder.AddContent(8, ValueString);
    builder.CloseElement();
    builder.CloseElement();
    builder.AddMarkupContent(9, "\n\n    ");

    builder.OpenElement(10, "button");
    builder.AddAttribute(11, "class",
      "flex justify-center items-center \n                               h-full min-w-[50px] max-w-[50px]\n                               rounded-r\n                               bg-property-grid-button-bg\n                               active:bg-property-grid-button-active-bg\n                               hover:bg-property-grid-button-hover-bg\n                               disabled:bg-property-grid-button-disabled-bg\n                               focus:outline-none");
    // A disabled button also blocks the dialog, since OnClick is reached only through it.
    builder.AddAttribute(12, "disabled", !Enabled);
    builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
    builder.OpenComponent<BelbenoSvgIcon>(14);
    builder.AddComponentParameter(15, "class", "fill-svg-fill");
    builder.AddComponentParameter(16, "Icon", BelbenoSvgIcons.ArrowDown);
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
    builder.CloseElement();
  }
}
