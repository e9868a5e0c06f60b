/*
 * Renders an importance marker: a small square colored by TmPresentationUtil for the importance,
 * with a red frame while the item is unacknowledged. FullTitle is its tooltip, and Title can
 * optionally be shown beside it.
 */
using Belbeno.Oik.Webadmin.Utils;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class CellImportance : ComponentBase {
    
    [Parameter]
    public int? Importance { get; set; }

    [Parameter]
    public bool? IsUnacked { get; set; }

    [Parameter]
    public bool ShowTitle { get; set; }

    string Title => Importance switch {
        null => string.Empty,
        _ => TmPresentationUtil.ImportanceToName(Importance.Value, true)
    };

    private string FullTitle => Importance switch {
        null => string.Empty,
        _ => TmPresentationUtil.ImportanceToName(Importance.Value, false)
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center");
        builder.OpenElement(2, "div");
        // Only an explicit true draws the red border, and a null IsUnacked counts as false. The
        // fixed w-4 h-4 box keeps markers aligned either way.
        builder.AddAttribute(3, "class", $"flex w-4 h-4 {(IsUnacked == true ? "border-red-500 border" : "")} mr-2");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "w-2 h-2 m-auto " + TmPresentationUtil.GetTmImportanceClass(Importance));
        builder.AddAttribute(6, "title", FullTitle);
        builder.CloseElement();
        builder.CloseElement();
        // The label needs both ShowTitle and a known importance. With a null importance only the
        // marker is drawn, and its tooltip is empty.
        if (ShowTitle && Importance.HasValue) {
            builder.OpenElement(7, "span");
            builder.AddContent(8, Title);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
