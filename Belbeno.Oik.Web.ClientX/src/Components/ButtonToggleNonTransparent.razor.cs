/*
 * Renders a bordered text toggle like ButtonToggle, except that the unselected state paints a card
 * background and normal text colour instead of staying transparent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class ButtonToggleNonTransparent : ComponentBase
{
    [Parameter][EditorRequired] public bool IsSelected { get; set; }
    
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, AdditionalAttributes);
        // Only the unselected branch differs, adding bg-card-bg and text-text-color before the
        // hover and pressed classes. The selected branch stays bg-button-color with inverted text.
        __builder.AddAttribute(3, "class", "h-8 text-sm px-4 \r\n               border border-border-color\r\n               " + (IsSelected ? "bg-button-color text-inverted-text-color" : "bg-card-bg text-text-color hover:bg-button-flat-hover-color active:bg-button-flat-pressed-color") + "\r\n               focus:outline-none \r\n               transition duration-300\r\n               disabled:opacity-25 disabled:cursor-not-allowed " + ExtraClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }

    /// <summary>
    /// This is empty unless the caller set class, in which case its string form is appended. For
    /// example, "w-full" makes the list end with "... cursor-not-allowed w-full".
    /// </summary>
    private string ExtraClasses => AdditionalAttributes?.TryGetValue("class", out var attrValue) == true
        ? attrValue.ToString() ?? string.Empty
        : string.Empty;
}
