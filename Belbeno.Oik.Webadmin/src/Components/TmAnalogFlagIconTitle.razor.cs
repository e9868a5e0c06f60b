/*
 * One row with the analog flag icon and title on the left and an apply-glyph button on the right
 * that raises OnToggled. Nothing is rendered when the flag has no title, and IsToggleDisabled is
 * passed on as the button's disabled attribute.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Utils;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components;

public class TmAnalogFlagIconTitle : ComponentBase {

    #region Properties

    [Parameter, EditorRequired] public TmFlags Flag { get; set; }
    [Parameter] public bool IsInactive { get; set; }
    [Parameter, EditorRequired] public EventCallback OnToggled { get; set; }
    [Parameter] public bool IsToggleDisabled { get; set; } = false;

    #endregion

    #region Privates

    /// <summary>
    /// The same utility title is what the child icon falls back to, because no CustomName is passed
    /// to it.
    /// </summary>
    string Title => TmPresentationUtil.GetTmAnalogFlagTitle(Flag);

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // An empty title skips the whole row, including the toggle button.
        if(string.IsNullOrEmpty(Title))
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center justify-between");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex space-x-2 mr-2");
        // The icon gets Flag and IsInactive but no CustomName, so its empty-name check matches
        // this component's check.
        builder.OpenComponent<TmAnalogFlagIcon>(4);
        builder.AddAttribute(5, "Flag", Flag);
        builder.AddAttribute(6, "IsInactive", IsInactive);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n        ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "text-sm");
        builder.AddContent(10, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenComponent<ButtonFlatIconBelbeno>(12);
        builder.AddAttribute(13, "Glyph", BelbenoGlyph.Apply);
        builder.AddAttribute(14, "class", "!w-5 !h-5");
        builder.AddAttribute(15, "disabled", IsToggleDisabled);
        // Wraps the parent's OnToggled with this component as receiver, so a click invokes the
        // parent's callback.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggled));
        builder.CloseComponent();

        builder.CloseElement();
    }

    #endregion
}
