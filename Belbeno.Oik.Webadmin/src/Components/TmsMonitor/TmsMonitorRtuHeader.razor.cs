/*
 * Renders the header for one RTU. It renders nothing when Rtu is null; otherwise it renders a
 * MonitorTableHeader whose child content holds three tab items (Status, Analog, Accum) on the left
 * and the RTU's formatted title on the right. The tab whose type equals SelectedTmType is marked
 * active, and a click on any tab only passes that type to OnTmTypeSelected. The parent must store
 * the new type and feed it back as SelectedTmType, because the component keeps no selection state
 * of its own.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models.Monitors;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;

namespace Belbeno.Oik.Webadmin.Components.TmsMonitor;

public class TmsMonitorRtuHeader : ComponentBase
{
    [Parameter, EditorRequired]
    public RtuTreeItem? Rtu { get; set; }

    [Parameter, EditorRequired]
    public TmType SelectedTmType { get; set; }

    [Parameter]
    public EventCallback<TmType> OnTmTypeSelected { get; set; }

    /// <summary>
    /// Fills the title format string with Rtu.Title and Rtu.Address. It falls back to an empty
    /// string when Rtu is null, though BuildRenderTree has already returned in that case.
    /// </summary>
    private string RtuTitle => Rtu != null ? string.Format(L.TmsMonitorRtuHeader__Title, Rtu.Title, Rtu.Address) : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Rtu == null)
            return;

        builder.OpenComponent<MonitorTableHeader>(0);
        // Sequence numbers are fixed literals so the renderer can match elements across renders;
        // gaps such as 10, 15 and 20 do no harm.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "flex flex-grow justify-between");

            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "flex space-x-1");

            content.OpenComponent<RtuTabItem>(6);
            content.AddComponentParameter(7, "Title", L.Tm__Types_Status);
            content.AddComponentParameter(8, "IsActive", SelectedTmType == TmType.Status);
            content.AddComponentParameter(9, "Clicked", EventCallback.Factory.Create(this, () => ToggleSelectedTmType(TmType.Status)));
            content.CloseComponent();

            content.OpenComponent<RtuTabItem>(11);
            content.AddComponentParameter(12, "Title", L.Tm__Types_Analog);
            content.AddComponentParameter(13, "IsActive", SelectedTmType == TmType.Analog);
            content.AddComponentParameter(14, "Clicked", EventCallback.Factory.Create(this, () => ToggleSelectedTmType(TmType.Analog)));
            content.CloseComponent();

            content.OpenComponent<RtuTabItem>(16);
            content.AddComponentParameter(17, "Title", L.Tm__Types_Accum);
            content.AddComponentParameter(18, "IsActive", SelectedTmType == TmType.Accum);
            content.AddComponentParameter(19, "Clicked", EventCallback.Factory.Create(this, () => ToggleSelectedTmType(TmType.Accum)));
            content.CloseComponent();

            content.CloseElement();

            content.OpenElement(21, "div");
            content.AddAttribute(22, "class", "mr-2 self-end");
            content.AddContent(23, RtuTitle);
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Despite the name, nothing is toggled. The type is forwarded unchanged, so clicking the
    /// already active tab reports the same type again.
    /// </summary>
    private async Task ToggleSelectedTmType(TmType newType)
    {
        await OnTmTypeSelected.InvokeAsync(newType);
    }
}
