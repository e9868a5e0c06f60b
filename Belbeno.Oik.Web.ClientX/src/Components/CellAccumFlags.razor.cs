/*
 * Renders the flags of an accumulator TM as a row of icons. Each flag in the fixed FlagsToDisplay
 * list that is also set in Flags becomes one TmAccumFlagIcon, in list order, inside a spaced div.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class CellAccumFlags : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "space-x-1");
        // The filter walks the list rather than the enum, so icon order follows the list and set
        // flags missing from it never show; HasFlag needs every bit of f set in Flags, and with
        // none set the div renders empty.
        foreach (TmFlags f in System.Linq.Enumerable.Where(FlagsToDisplay, f =>
        {
            return this.Flags.HasFlag(f);
        }))
        {
            __builder.OpenComponent<TmAccumFlagIcon>(2);
            __builder.AddComponentParameter(3, "Flag", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TmFlags>(f));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The accumulator tm flags
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TmFlags Flags { get; set; }
    
    /// <summary>
    /// The list fixes the display order: with Invalid and Unreliable both set, Unreliable's icon
    /// comes first.
    /// </summary>
    private static readonly List<TmFlags> FlagsToDisplay = new()
    {
        TmFlags.Unreliable,
        TmFlags.Invalid,
        TmFlags.ResChannel,
        TmFlags.Requested,
        TmFlags.ManuallyBlocked,
        TmFlags.ManuallySet
    };
}
