/*
 * Renders each TmControlScriptCondition as a row with a status glyph and its text in small print.
 * A met condition gets the ConditionTrue glyph with success styling, and an unmet one gets
 * ConditionFalse with alert styling. A null Conditions list shows a TelerikLoader, while an empty
 * list renders nothing. The component keeps no state of its own and rebuilds its whole output from
 * Conditions on every render.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class SchemeTmControlConditions : ComponentBase
{
    [Parameter, EditorRequired]
    public List<TmControlScriptCondition>? Conditions { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Null is treated as still loading: only the wrapped loader is emitted, and the method
        // returns before any rows are built.
        if (Conditions == null)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<TelerikLoader>(1);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // An empty list emits no markup at all, not even the outer container.
        if (Conditions.Count == 0)
        {
            return;
        }

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mt-2 space-y-2");

        // Every row reuses sequence numbers 4 to 14, and no key is set, so rows are matched by
        // position between renders.
        foreach (var condition in Conditions)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex items-center space-x-2");

            if (condition.IsConditionMet)
            {
                builder.OpenComponent<IconBelbeno>(6);
                builder.AddComponentParameter(7, "Glyph", BelbenoGlyph.ConditionTrue);
                builder.AddComponentParameter(8, "class", "text-success-brush");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<IconBelbeno>(9);
                builder.AddComponentParameter(10, "Glyph", BelbenoGlyph.ConditionFalse);
                builder.AddComponentParameter(11, "class", "text-alert-brush");
                builder.CloseComponent();
            }

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "text-xs");
            builder.AddContent(14, condition.Text);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
