/*
 * Chooses the SVG icon, CSS classes, background colour and title for one PseudoFlags value, and
 * the markup reads these computed properties on each render.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class PseudoFlagIcon : ComponentBase
{
    [Parameter]
    public PseudoFlags Flag { get; set; }

    [Parameter]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Only HasTmProviders appends a one-pixel negative right margin to the base classes.
    /// </summary>
    private string Class => _baseSvgClass +  (Flag == PseudoFlags.HasTmProviders ? " mr-[-1px]" : "");

    /// <summary>
    /// Any flag other than HasTmProviders falls back to the Unknown icon.
    /// </summary>
    private IBelbenoSvgIcon Icon => Flag switch
    {
        PseudoFlags.HasTmProviders => BelbenoSvgIcons.PseudoFlagHasTmProviders,
        _ => BelbenoSvgIcons.Unknown
    };

    /// <summary>
    /// Inactive flags get a grey background and active ones a blue background.
    /// </summary>
    private string BackgroundColor => !IsActive ? "bg-[#c1c1c1]" : "bg-[#7a87cc]";

    private string Title => TmPresentationUtil.GetPseudoFlagTitle(Flag);

    private readonly string _baseSvgClass = "fill-svg-fill h-[14px]"; 
}
