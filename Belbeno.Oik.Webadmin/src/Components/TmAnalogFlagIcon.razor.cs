/*
 * Renders a 20×20 image for an analog TM flag. The file name is built from the utility's icon name
 * plus "Off" when inactive, and alt and title use CustomName or the flag's title. If that name is
 * empty, nothing is rendered.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Utils;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class TmAnalogFlagIcon : ComponentBase {

    #region Properties

    [Parameter, EditorRequired] public TmFlags Flag { get; set; }
    [Parameter] public string CustomName { get; set; }
    [Parameter] public bool HasFlag { get; set; }
    [Parameter] public bool IsInactive { get; set; }

    #endregion

    #region Privates

    /// <summary>
    /// If the utility returns "X" and IsInactive is true, the image becomes
    /// assets/images/flags/FlagXOff.png.
    /// </summary>
    string Icon => TmPresentationUtil.GetTmAnalogFlagIcon(Flag) + (IsInactive ? "Off" : "");
    /// <summary>
    /// Only null falls back to the utility title. An empty CustomName still suppresses rendering.
    /// </summary>
    string Name => CustomName ?? TmPresentationUtil.GetTmAnalogFlagTitle(Flag);

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if(string.IsNullOrEmpty(Name))
            return;

        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "src", "assets/images/flags/Flag" + Icon + ".png");
        builder.AddAttribute(2, "alt", Name);
        builder.AddAttribute(3, "title", Name);
        builder.AddAttribute(4, "class", "inline");
        builder.AddAttribute(5, "width", "20");
        builder.AddAttribute(6, "height", "20");
        builder.CloseElement();
    }

    #endregion
}
