/*
 * Shows who acked a TM and when, as two stacked secondary-text lines with the timestamp above the
 * user name. Nothing is rendered unless both User and Time are given.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class CellAckInfo : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // If either value is missing, rendering ends before any element opens, so a half-filled
        // cell never appears. The values are copied to locals so that the child-content delegates
        // below capture them.
        string? userString = this.User;
        if (userString == null)
        {
            return;
        }
        DateTime? time = this.Time;
        if (!time.HasValue)
        {
            return;
        }
        DateTime timeValue = time.GetValueOrDefault();
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-col");
        __builder.OpenComponent<SecondaryText>(2);
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            // Prints a day-first, dot-separated date and a 24-hour time to the second; the
            // DateTime is shown as given, with no time zone conversion here.
            __builder2.AddContent(4, $"{timeValue:dd.MM.yyyy HH:mm:ss}");
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, " \r\n    ");
        __builder.OpenComponent<SecondaryText>(6);
        __builder.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddContent(8, userString);
        });
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// The user that acked the TM.
    /// </summary>
    [Parameter]
    public string? User { get; set; }
    
    /// <summary>
    /// The time the tm was acked.
    /// </summary>
    [Parameter]
    public DateTime? Time { get; set; }
}
