/*
 * Renders a date-time as two stacked lines, with the date in secondary text above and the time
 * below. When DateTime is null the component renders nothing at all.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class CellDateTime : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Returning before OpenElement leaves the render tree empty for a null value, rather than
        // rendering an empty div.
        DateTime value;
        DateTime? dateTime = this.DateTime;
        if (dateTime.HasValue)
        {
            value = dateTime.GetValueOrDefault();
        }
        else
        {
            return;
        }
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-col");
        __builder.OpenComponent<SecondaryText>(2);
        __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)delegate (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddContent(4, $"{value:dd.MM.yyyy}");
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, " \r\n  ");
        __builder.OpenElement(6, "span");
        // The flag chooses between hours and minutes only and full precision down to milliseconds;
        // each branch has its own sequence number, so the diff treats them as distinct content.
        if (this.IsTimeFormatWithoutSecAndMsec)
        {
            __builder.AddContent(7, $"{value:HH:mm}");
        }
        else
        {
            // fff prints milliseconds as three zero-padded digits, so 7 ms shows as .007.
            __builder.AddContent(8, $"{value:HH:mm:ss.fff}");
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// The datetime to display. If NULL nothing is rendered.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public DateTime? DateTime { get; set; }
    
    /// <summary>
    /// Time will be without seconds and milliseconds.
    /// </summary>
    [Parameter]
    public bool IsTimeFormatWithoutSecAndMsec { get; set; } = false;
}
