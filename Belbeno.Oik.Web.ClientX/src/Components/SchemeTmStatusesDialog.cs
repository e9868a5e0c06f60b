/*
 * Shows a scheme's statuses in a table sorted by address, or a localized no-statuses text when
 * there are none. OnInitialized takes a sorted copy of TmStatuses once. BuildRenderTree then hands
 * that copy and the focus callback to TableTmStatuses.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// The scheme's statuses in a table, in address order, as the analogs' dialog shows analogs.
/// </summary>
[Authorize]
public class SchemeTmStatusesDialog : ComponentBase
{
    /// <summary>
    /// Filled only by OnInitialized, so the table renders this sorted copy and not the TmStatuses
    /// list the parent passed.
    /// </summary>
    private readonly List<TmStatus> _statuses = new();

    [Parameter, EditorRequired]
    public List<TmStatus> TmStatuses { get; set; } = new();

    [Parameter, EditorRequired]
    public EventCallback<TmAddr> OnTmAddrFocusRequested { get; set; }

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    /// <summary>
    /// OrderBy is a stable sort, so statuses with equal addresses keep the order they arrived in.
    /// </summary>
    protected override void OnInitialized() => _statuses.AddRange(TmStatuses.OrderBy(tag => tag.TmAddr));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4");
        if (_statuses.Count > 0)
        {
            builder.OpenComponent<TableTmStatuses>(2);
            builder.AddComponentParameter(3, "CustomOpenSchemeHandler",
                EventCallback.Factory.Create<TmAddr>(this, OnTmAddrFocusRequested));
            // The table gets the component's own list, which is the one sorted at initialization.
            builder.AddComponentParameter(4, "Statuses", _statuses);
            builder.CloseComponent();
        }
        else
        {
            // The empty case uses its own sequence number (5), so the renderer can tell the text
            // apart from the table branch.
            builder.AddContent(5, L.Scheme__TmStatuses_NoStatuses);
        }
        builder.CloseElement();
    }
}
