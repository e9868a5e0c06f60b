/*
 * Renders the flags of an analog TM as a row of TmAnalogFlagIcon components. There is one icon for
 * each flag in FlagsToDisplay that is set in Flags, kept in list order.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class CellAnalogFlags : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "space-x-1");
        // Only listed flags can appear, and HasFlag needs all bits of f set in Flags; when none
        // are set, the spaced div is still rendered, just empty.
        foreach (TmFlags f in System.Linq.Enumerable.Where(FlagsToDisplay, f =>
        {
            return this.Flags.HasFlag(f);
        }))
        {
            __builder.OpenComponent<TmAnalogFlagIcon>(2);
            __builder.AddComponentParameter(3, "Flag", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TmFlags>(f));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The analog tm flags
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TmFlags Flags { get; set; }
    
    /// <summary>
    /// Compared with the accumulator list, this one adds Abnormal and the four level flags LevelA
    /// to LevelD, in that order.
    /// </summary>
    private static readonly List<TmFlags> FlagsToDisplay = new()
    {
        TmFlags.Unreliable,
        TmFlags.Invalid,
        TmFlags.ResChannel,
        TmFlags.Requested,
        TmFlags.Abnormal,
        TmFlags.ManuallyBlocked,
        TmFlags.ManuallySet,
        TmFlags.LevelA,
        TmFlags.LevelB,
        TmFlags.LevelC,
        TmFlags.LevelD
    };
}
