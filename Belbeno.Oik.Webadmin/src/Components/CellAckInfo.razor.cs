/*
 * Renders an acknowledgement cell as two stacked secondary-text lines, the time and then the user.
 * Nothing is rendered unless both values are present.
 */
using Belbeno.Oik.Webadmin.Utils;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class CellAckInfo : ComponentBase {


    [Parameter]
    public string? User { get; set; }
    
    [Parameter]
    public DateTime? Time { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (User is not { } user || Time is not { } time) {
            return;
        }
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col");
        builder.OpenComponent<SecondaryText>(2);
        // The time is shown as two-digit day and month and a four-digit year, then 24-hour hours,
        // minutes and seconds.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, $"{time:dd.MM.yyyy HH:mm:ss}")));
        builder.CloseComponent();
        builder.AddMarkupContent(5, " \n    ");
        builder.OpenComponent<SecondaryText>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, user)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
