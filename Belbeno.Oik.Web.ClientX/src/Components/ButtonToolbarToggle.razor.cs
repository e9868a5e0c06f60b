using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// A toggle button with the toolbar colors.
/// 
/// Used in the global toolbar as part of the global navigation.
/// 
/// Should be used only for like toggle navigation which affects the global state.
/// </summary>
[Authorize]
public class ButtonToolbarToggle : ComponentBase
{
    /// <summary>
    /// Attribute order matters: splatted attributes come before the fixed type and class, so a
    /// caller's "type" or "class" is overwritten by the values written after them. A caller's class
    /// is kept only by appending it through ExtraClasses.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddMultipleAttributes(2, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
        // The selected state swaps to filled colors and drops the hover and active backgrounds;
        // any caller class goes last, for example "ml-2".
        __builder.AddAttribute(3, "class", "h-7 text-sm px-4 \r\n               border border-button-toolbar-color\r\n               " + (this.IsSelected ? "bg-button-toolbar-color text-toolbar-bg" : "text-button-toolbar-color hover:bg-header-bg active:bg-header-bg") + "\r\n               focus:outline-none \r\n               transition duration-300\r\n               disabled:opacity-25 disabled:cursor-not-allowed " + this.ExtraClasses);
        __builder.AddContent(4, ChildContent);
        __builder.CloseElement();
    }
    #nullable disable
    /// <summary>
    /// Determines if the button is shown as selected (filled with the toolbar color) or not.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public bool IsSelected { get; set; }
    
    /// <summary>
    /// Rendered inside the button as its label; when null the button is empty.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Catch-all parameter for additional html attributes that are not explicitly defined (<see href="https://learn.microsoft.com/en-us/aspnet/core/blazor/components/splat-attributes?view=aspnetcore-6.0" />).
    /// 
    /// The only supported property is class - which is set besides the default classes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }
    #nullable restore
    
    /// <summary>
    /// Yields the caller's "class" value as text, or an empty string when there are no extra
    /// attributes, no class key, or a value whose ToString returns null.
    /// </summary>
    private string ExtraClasses =>  AdditionalAttributes?.TryGetValue("class", out object? value) == true
        ? value.ToString() ?? string.Empty
        : string.Empty;
}
