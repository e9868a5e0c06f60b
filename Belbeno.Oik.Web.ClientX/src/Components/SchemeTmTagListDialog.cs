/*
 * Renders a tag list bound to a scheme element: a bold heading with the list's name, then tables
 * of its statuses, analogs and accumulators. The statuses table is rendered even for an empty
 * status list. The analog and accumulator tables appear only when their lists are non-empty. All
 * three tables share one focus callback, so picking an address in any of them reaches
 * OnTmAddrFocusRequested.
 */
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// A tag list bound to a scheme element: its name and its statuses, analogs and accumulators, each
/// kind in its table (a kind the list lacks shows nothing).
/// </summary>
[Authorize]
public class SchemeTmTagListDialog : ComponentBase
{
    /// <summary>
    /// The parent must set this: rendering reads Name and the three lists straight away, with no
    /// null checks.
    /// </summary>
    [Parameter, EditorRequired]
    public SchemeTmTagList TmTagList { get; set; } = null!;

    [Parameter, EditorRequired]
    public EventCallback<TmAddr> OnTmAddrFocusRequested { get; set; }

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Built once per render and passed to up to three tables.
        var focus = EventCallback.Factory.Create<TmAddr>(this, OnTmAddrFocusRequested);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 space-y-4");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "font-bold");
        builder.AddContent(4, TmTagList.Name);
        builder.CloseElement();

        // Unlike the two tables below, this one has no Count check, so it shows even when
        // TmStatuses is empty.
        builder.OpenComponent<TableTmStatuses>(5);
        builder.AddComponentParameter(6, "CustomOpenSchemeHandler", focus);
        builder.AddComponentParameter(7, "Statuses", TmTagList.TmStatuses);
        builder.CloseComponent();

        // Each optional table keeps fixed sequence numbers (8–10, 11–13), whether or not the other
        // one is present.
        if (TmTagList.TmAnalogs.Count > 0)
        {
            builder.OpenComponent<TableTmAnalogs>(8);
            builder.AddComponentParameter(9, "CustomOpenSchemeHandler", focus);
            builder.AddComponentParameter(10, "Analogs", TmTagList.TmAnalogs);
            builder.CloseComponent();
        }

        if (TmTagList.TmAccums.Count > 0)
        {
            builder.OpenComponent<TableTmAccums>(11);
            builder.AddComponentParameter(12, "CustomOpenSchemeHandler", focus);
            builder.AddComponentParameter(13, "Accums", TmTagList.TmAccums);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
