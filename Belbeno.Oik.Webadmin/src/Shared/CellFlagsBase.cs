/*
 * Base for a Blazor component that shows a tag's flags. It keeps a fixed list of the flags to
 * display, in display order. For each flag it builds a hover title from the localized flag name,
 * and for a status it adds that status's custom flag name in parentheses.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Shared;

public class CellFlagsBase : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public TmTag Tag { get; set; } = default!;

    protected static readonly List<TmFlags> FlagsToDisplay = new()
    {
        TmFlags.Inverted,
        TmFlags.Blocked,
        TmFlags.ManualBlocked,
        TmFlags.ManualSet,
        TmFlags.Requested,
        TmFlags.ResChan,
        TmFlags.Invalid,
        TmFlags.Abnormal,
        TmFlags.HasAlarm,
        TmFlags.LevelA,
        TmFlags.LevelB,
        TmFlags.LevelC,
        TmFlags.LevelD,
    };

    protected string GetTitle(TmFlags flag)
    {
        // Only a TmStatus can add a suffix, and only when its custom name is neither null nor
        // empty; a custom name "X" turns "Name" into "Name (X)".
        string extraSuffix =
            Tag is TmStatus tmStatus
            && tmStatus.GetCustomFlagName(flag) is { } customFlag
            && !string.IsNullOrEmpty(customFlag)
                ? $" ({customFlag})"
                : "";
        return TmPresentationUtil.GetTmFlagName(flag, Tag.Type) + extraSuffix;
    }
}
