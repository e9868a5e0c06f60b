/*
 * Renders a date-time cell as two stacked lines: the date in secondary text above the time of day
 * with milliseconds. Nothing is rendered when DateTime is null.
 */
using Belbeno.Oik.Webadmin.Utils;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class CellDateTime : ComponentBase {
    
    [Parameter, EditorRequired]
    public DateTime? DateTime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (DateTime is not { } value) {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col");
        builder.OpenComponent<SecondaryText>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, $"{value:dd.MM.yyyy}")));
        builder.CloseComponent();
        builder.AddMarkupContent(5, " \n    ");
        builder.OpenElement(6, "span");
        // The time uses 24-hour hours plus three-digit milliseconds, so two events within the same
        // second still show distinct values.
        builder.AddContent(7, $"{value:HH:mm:ss.fff}");
        builder.CloseElement();
        builder.CloseElement();
    }
}
