/*
 * Renders a row of flag icons for a tag: first an optional marker showing the tag has providers,
 * then one icon for each displayed flag that is set on the tag. The flag set is read from the tag
 * according to its concrete type.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Shared;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TagCellFlags : CellFlagsBase
{
    [Parameter][EditorRequired]
    public bool HasTmProvider { get; set; }

    /// <summary>
    /// Only status, analog and accumulator tags carry flags; any other tag type throws as soon as a
    /// flag is checked.
    /// </summary>
    private TmFlags Flags => Tag switch
    {
        TmStatus c => c.Flags,
        TmAnalog c => c.Flags,
        TmAccum  c => c.Flags,
        _ => throw new ArgumentOutOfRangeException()
    };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex space-x-1");
        // The provider marker always comes before the tag's own flags.
        if (HasTmProvider)
        {
            __builder.OpenComponent<PseudoFlagIcon>(2);
            __builder.AddComponentParameter(3, "Flag", PseudoFlags.HasTmProviders);
            __builder.CloseComponent();
        }
        // Icons follow the order of FlagsToDisplay, and Flags is read again for each candidate
        // flag.
        foreach (var flag in FlagsToDisplay.Where(f => Flags.HasFlag(f)))
        {
            __builder.OpenComponent<TmFlagIcon>(4);
            __builder.AddComponentParameter(5, "Flag", flag);
            __builder.AddComponentParameter(6, "Type", Tag.Type);
            __builder.AddComponentParameter(7, "Title", GetTitle(flag));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }
}
