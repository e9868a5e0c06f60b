/*
 * Renders a labelled on/off switch in which a visually hidden checkbox drives a CSS track, knob
 * and caption through Tailwind peer classes. The component stores no state: IsChecked sets the
 * checkbox on each render, and OnChange hands the browser's change event back to the parent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonToolbarSwitch : ComponentBase
{
    [Parameter][EditorRequired] public bool IsChecked { get; set; }
    [Parameter][EditorRequired] public Action<ChangeEventArgs> OnChange { get; set; }
    
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Wrapping the input in the label means a click anywhere on the track or caption toggles
        // the checkbox.
        __builder.OpenElement(0, "label");
        __builder.AddMultipleAttributes(1, AdditionalAttributes);
        __builder.AddAttribute(2, "class", "inline-flex items-center cursor-pointer " + ExtraClasses);
        __builder.OpenElement(3, "input");
        __builder.AddAttribute(4, "type", "checkbox");
        __builder.AddAttribute(5, "checked", IsChecked);
        __builder.AddAttribute(6, "onchange", OnChange);
        // sr-only hides the checkbox visually while keeping it focusable. peer marks it so that
        // later siblings can react to its checked state.
        __builder.AddAttribute(7, "class", "peer sr-only");
        __builder.CloseElement();
        // The track must come after the input, because peer-checked selectors only reach later
        // siblings. On Tailwind's default scale the 1rem knob starts 0.125rem in and moves
        // 1.25rem, ending 0.125rem from the right edge of the 2.5rem track.
        __builder.AddMarkupContent(8, "\r\n  <div class=\"relative w-10 h-5 bg-button-switch-off-color rounded-full peer\r\n              after:content-[\'\'] after:absolute after:left-0.5 after:top-0.5 after:w-4 after:h-4 \r\n              after:bg-button-toolbar-color after:rounded-full \r\n              peer-checked:bg-button-switch-on-color peer-checked:after:translate-x-5\r\n              after:transition-all\r\n              peer-focus:outline-none\"></div>\r\n  ");
        __builder.OpenElement(9, "span");
        // The caption is drawn at 60% of the toolbar colour when off and at full colour when
        // checked.
        __builder.AddAttribute(10, "class", "ml-2 text-sm text-button-toolbar-color/60 peer-checked:text-button-toolbar-color");
        __builder.AddContent(11, ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
    }
    
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
