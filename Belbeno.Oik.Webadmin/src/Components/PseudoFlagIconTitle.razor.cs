/*
 * Shows a PseudoFlagIcon with its text title in a flex row. Flag and IsActive go straight to the
 * icon, and the title comes from TmPresentationUtil.GetPseudoFlagTitle.
 */
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Utils;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Webadmin.Components;

public class PseudoFlagIconTitle : ComponentBase {

    #region Properties

    [Parameter, EditorRequired] public PseudoFlags Flag { get; set; }

    [Parameter] public bool IsActive { get; set; }

    #endregion

    #region Privates

    /// <summary>
    /// Recomputed on every render, so it follows any change to Flag.
    /// </summary>
    string Title => TmPresentationUtil.GetPseudoFlagTitle(Flag);

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center space-x-2 mr-2");
        builder.OpenComponent<PseudoFlagIcon>(2);
        builder.AddAttribute(3, "Flag", Flag);
        builder.AddAttribute(4, "IsActive", IsActive);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n        ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "text-sm");
        builder.AddContent(8, Title);
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
