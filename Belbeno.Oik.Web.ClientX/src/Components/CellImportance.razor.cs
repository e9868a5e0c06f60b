using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// An importance dot, framed in red only when IsUnacked is true.
/// </summary>
[Authorize]
public class CellImportance : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Both null and false give no border, so tables without ack status show no frame.
        __builder.AddAttribute(1, "class", "flex w-4 h-4 " + (!this.IsUnacked.HasValue || !this.IsUnacked.Value ? "" : "border-red-500 border"));
        __builder.OpenElement(2, "div");
        // The color class for the importance, including null, comes from TmUtil.
        __builder.AddAttribute(3, "class", "w-2 h-2 m-auto " + TmUtil.GetTmImportanceClass(this.Importance));
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Null results in an 'N/A' background.
    /// </summary>
    [Parameter]
    public int? Importance { get; set; } = null;
    
    /// <summary>
    /// Null by default because it is only displayed in acked-status table.
    /// </summary>
    [Parameter]
    public bool? IsUnacked { get; set; } = null;
}
