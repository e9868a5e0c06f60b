/*
 * Renders status TM flags as TmStatusFlagIcon components, one for each set flag from
 * FlagsToDisplay in list order. The telecontrol flag is also gated by a user setting read through
 * the injected IInfrastructure.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class CellStatusFlags : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "space-x-1");
        foreach (TmFlags f in this.VisibleFlags)
        {
            __builder.OpenComponent<TmStatusFlagIcon>(2);
            __builder.AddComponentParameter(3, "Flag", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<TmFlags>(f));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The status tm flags
    /// </summary>
    [Parameter]
    [EditorRequired]
    public TmFlags Flags { get; set; }

    [Inject] IInfrastructure Infrastructure { get; set; } = default!; // Dependency injection will instantiate it.
    /// <summary>
    /// TmCtrlPresent shows only when it is set and UserSettings.IsTablesTelecontrolFlagVisible is
    /// true; every other listed flag only needs to be set. The setting is read each time the
    /// component renders, so a change shows on its next render.
    /// </summary>
    private IEnumerable<TmFlags> VisibleFlags => FlagsToDisplay.Where(f => Flags.HasFlag(f) && (f != TmFlags.TmCtrlPresent || Infrastructure.UserSettings.IsTablesTelecontrolFlagVisible));
    
    /// <summary>
    /// TmCtrlPresent comes first in the list, so whenever it is visible its icon leads the row.
    /// </summary>
    private static readonly List<TmFlags> FlagsToDisplay = new()
    {
        TmFlags.TmCtrlPresent,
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
