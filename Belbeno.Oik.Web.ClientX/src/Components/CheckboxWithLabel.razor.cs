using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// The checkbox is inside the label, so clicking the text toggles it as well.
/// </summary>
[Authorize]
public class CheckboxWithLabel : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "label");
        __builder.OpenElement(1, "input");
        __builder.AddAttribute(2, "type", "checkbox");
        // One-way binding: the box shows Checked, but clicking does not write it back. The parent
        // must update Checked from OnChange, or the next render resets the box.
        __builder.AddAttribute(3, "checked", this.Checked);
        // ChangeEventArgs.Value holds the new checked state as a bool.
        __builder.AddAttribute(4, "onchange", this.OnChange);
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\r\n    ");
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "class", "text-sm ml-2");
        __builder.AddContent(8, this.ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
    }

    #nullable disable
    /// <summary>
    /// Content to be rendered as the label text next to the checkbox.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    
    /// <summary>
    /// Initial and re-rendered checked state, driven by the parent.
    /// </summary>
    [Parameter]
    public bool Checked { get; set; }
    
    /// <summary>
    /// Gets or sets the action to perform when the checkbox value changes.
    /// </summary>
    /// <value>
    /// An action that takes a <see cref="ChangeEventArgs"/> parameter.
    /// </value>
    /// <remarks>
    /// This property is used to specify the event handler for the checkbox's OnChange event. It allows you to define custom logic to be executed when the checkbox value changes.
    /// </remarks>
    [Parameter]
    public Action<ChangeEventArgs> OnChange { get; set; }
    #nullable restore
}
