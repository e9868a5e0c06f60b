/*
 * Renders a closable panel that lists topology traces of one type as nested lists. Header chooses
 * a localized heading by TraceType and, for three known types, formats the trace count into it.
 * BuildRenderTree emits nothing when there are no traces or the type is None. Otherwise it draws a
 * close button wired to OnClose, the heading, one list per trace and one item per equipment entry.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using L = Belbeno.Oik.Web.ClientX.Resources.Localization.L;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme;

/// <summary>
/// Элемент топологии
/// </summary>
[Authorize]
public class SchemeTopologyTrace : ComponentBase
{
    /// <summary>
    /// Информация о типе топологии
    /// </summary>
    [Parameter, EditorRequired]
    public TmTopologyTraceType TraceType { get; set; }

    /// <summary>
    /// Трассы топологии
    /// </summary>
    [Parameter, EditorRequired]
    public List<CimEquipmentTrace> Traces { get; set; } = new();

    /// <summary>
    /// Callback для закрытия
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// For VoltageSource, GroundSource and AdjacentSection, Traces.Count is passed as the format
    /// argument, so three traces put 3 into that type's template. Any other value, None included,
    /// gets the default heading with no count.
    /// </summary>
    private string Header
    {
        get
        {
            switch (TraceType)
            {
                case TmTopologyTraceType.VoltageSource:
                    return string.Format(L.SchemeSvg__TraceHeader_VoltageSource, Traces.Count);
                case TmTopologyTraceType.GroundSource:
                    return string.Format(L.SchemeSvg__TraceHeader_GroundSource, Traces.Count);
                case TmTopologyTraceType.AdjacentSection:
                    return string.Format(L.SchemeSvg__TraceHeader_AdjacentSection, Traces.Count);
                default:
                    return L.SchemeSvg__TraceHeader_Default;
            }
        }
    }
    
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // An empty list or a None type renders neither the panel nor its close button.
        if (Traces.Count == 0 || TraceType == TmTopologyTraceType.None)
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "relative bg-popup-bg text-text-color shadow-lg rounded overflow-auto max-h-full");
        __builder.OpenComponent<ButtonClose>(2);
        // Clicking only invokes the parent's OnClose. Nothing in this component hides the panel,
        // so the parent must act on the callback.
        __builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, OnClose));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\r\n  ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "p-4 space-y-4");
        __builder.OpenElement(7, "div");
        __builder.AddContent(8, Header);
        __builder.CloseElement();
        // Each trace becomes its own list, and the numbers inside the loops repeat on each pass,
        // as Blazor expects for repeated content.
        foreach (CimEquipmentTrace trace in Traces)
        {
            __builder.OpenElement(9, "ul");
            __builder.AddAttribute(10, "class", "divide-y *:py-2 text-xs");
            foreach (CimEquipmentInfo equipment in trace.Equipment)
            {
                __builder.OpenElement(11, "li");
                __builder.AddContent(12, equipment.DisplayName);
                // The status address appears as a dimmed span beside the name only when it is
                // non-empty.
                if (!string.IsNullOrEmpty(equipment.TmStatusAddr))
                {
                    __builder.OpenElement(13, "span");
                    __builder.AddAttribute(14, "class", "text-text-color/40 ml-4");
                    __builder.AddContent(15, equipment.TmStatusAddr);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
    }
}
