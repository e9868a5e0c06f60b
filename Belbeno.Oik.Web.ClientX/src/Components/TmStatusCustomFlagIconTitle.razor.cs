/*
 * Renders one row for a custom telemetry-status flag: a flag icon, a "name: status" label and an
 * apply button that reports clicks to the parent. The name, status text and inactive state are all
 * read from the TmStatus parameter for the given Flag each time they are used, and nothing is
 * cached. When the flag is not set, the icon gets IsInactive and the label is dimmed.
 */
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
namespace Belbeno.Oik.Web.ClientX.Components {
    [Authorize]
    public class TmStatusCustomFlagIconTitle : Microsoft.AspNetCore.Components.ComponentBase {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            // An empty or null custom name renders nothing, so a flag with no custom name produces
            // no row and no button.
            if (string.IsNullOrEmpty(Name)) { return; }
            // The outer row puts the icon-and-label group on the left and the toggle button on the
            // right.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex items-center justify-between");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "flex space-x-2");
            __builder.OpenComponent<TmStatusFlagIcon>(4);
            __builder.AddComponentParameter(5, "Flag", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.Tm.TmFlags>(Flag));
            __builder.AddComponentParameter(6, "CustomName", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Name));
            __builder.AddComponentParameter(7, "IsInactive", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsInactive));
            __builder.CloseComponent();
            __builder.AddMarkupContent(8, "\r\n    ");
            __builder.OpenElement(9, "span");
            // With the flag unset the class becomes "text-sm text-text-color/20"; with it set it
            // is "text-sm " with a trailing space.
            __builder.AddAttribute(10, "class", "text-sm " + (IsInactive ? "text-text-color/20" : ""));
            __builder.AddContent(11, this.Name);
            __builder.AddContent(12, ": ");
            __builder.AddContent(13, this.Status);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n  ");
            __builder.OpenComponent<ButtonFlatIconBelbeno>(15);
            __builder.AddComponentParameter(16, "Glyph", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph>(Belbeno.Oik.Web.ClientX.Models.BelbenoGlyph.Apply));
            __builder.AddComponentParameter(17, "class", (object)"!w-5 !h-5");
            __builder.AddComponentParameter(18, "disabled", (object)IsToggleDisabled);
            // A click only invokes OnToggled and never changes TmStatus here, so the parent must
            // update the status and re-render for the row to change.
            __builder.AddComponentParameter(19, "onclick", (object)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnToggled));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        [Microsoft.AspNetCore.Components.Parameter][Microsoft.AspNetCore.Components.EditorRequired] public TmStatus TmStatus { get; set; }
        [Microsoft.AspNetCore.Components.Parameter][Microsoft.AspNetCore.Components.EditorRequired] public TmFlags Flag { get; set; }
        [Microsoft.AspNetCore.Components.Parameter][Microsoft.AspNetCore.Components.EditorRequired] public bool IsToggleDisabled { get; set; }
        [Microsoft.AspNetCore.Components.Parameter][Microsoft.AspNetCore.Components.EditorRequired] public Microsoft.AspNetCore.Components.EventCallback OnToggled { get; set; }
        /// <summary>
        /// These getters query TmStatus on every access, so Name is looked up three times per
        /// render and always reflects the current parameter.
        /// </summary>
        private string Name => TmStatus.GetCustomFlagName(Flag);
        private string Status => TmStatus.GetCustomFlagStatus(Flag);
        /// <summary>
        /// A flag counts as inactive when TmStatus does not have it set.
        /// </summary>
        private bool IsInactive => !TmStatus.HasFlag(Flag);
    }
}
