/*
 * Page at /tm-tree/{channelId}/{rtuId}/s that loads the channel name, the RTU name and the status
 * list for the two route ids. It shows the statuses in TableTmStatuses, or a "no statuses" message
 * when the list is empty. The breadcrumbs run from the root link through the channel and RTU links
 * to a final statuses entry without a link. A successful load stores channel, RTU and category "s"
 * in Infrastructure.TmTreeContext. Until the load succeeds, only a busy indicator is rendered.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTree;
#pragma warning disable BL0005

[Authorize]
[Route("/tm-tree/{channelId:int}/{rtuId:int}/s")]
public class TmTreeStatusesPage : Shared.OikPage
{
    [Inject] private IInfrastructure Infrastructure { get; set; } = default!;
    [Inject] private IOikHttpApi Api { get; set; } = default!;

    [Parameter] public int ChannelId { get; set; }
    [Parameter] public int RtuId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        SetTitleAndIcon(L.Nav_TmTree, Models.PageIcon.TmTree);
        try
        {
            var (channelName, rtuName, statuses) = await Api.GetTmStatuses(ChannelId, RtuId);
            _statuses = statuses;
            // The channel crumb links back to the RTU list of this channel, for example
            // "/tm-tree/5".
            if (!channelName.IsNullOrEmpty())
                _breadcrumbs.Add(new()
                {
                    Text = channelName,
                    HRef = $"/tm-tree/{ChannelId}"
                });
            // With ChannelId 5 and RtuId 12, the RTU crumb links to "/tm-tree/5/12". It is skipped
            // when the RTU name is null or empty.
            if (!rtuName.IsNullOrEmpty())
                _breadcrumbs.Add(new()
                {
                    Text = rtuName,
                    HRef = $"/tm-tree/{ChannelId}/{RtuId}"
                });
            // Added even when both names are empty, so the shortest trail is the root link
            // followed by this entry.
            _breadcrumbs.Add(new()
            {
                Text = L.TmTree_Breadcrumb_Statuses,
            });

            // CategoryId "s" matches the final route segment of this page.
            Infrastructure.TmTreeContext = new()
            {
                ChannelId = ChannelId,
                RtuId = RtuId,
                CategoryId = "s"
            };
        }
        catch (Exception)
        {
            ShowToastError(L.TmTree_LoadingError);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Unlike the two list pages, this page has no style block, so the busy indicator takes
        // sequence 0.
        if (_statuses == null)
        {
            builder.OpenComponent<BusyIndicator>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SurfaceContainer>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<SurfaceSidebar>(3);
            container.AddAttribute(4, "ChildContent", (RenderFragment)(sidebar =>
            {
                sidebar.OpenComponent<BreabcrumbsVertical>(5);
                sidebar.AddComponentParameter(6, "Breadcrumbs", _breadcrumbs);
                sidebar.CloseComponent();
            }));
            container.CloseComponent();
            container.AddMarkupContent(7, "\r\n  ");
            container.OpenComponent<SurfaceCard>(8);
            container.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
            {
                // The return stops the "no statuses" message from being rendered after the table.
                if (_statuses.Count > 0)
                {
                    card.OpenComponent<TableTmStatuses>(10);
                    card.AddComponentParameter(11, "Statuses", _statuses);
                    // Passes true, typed as bool?, to turn on the address-point column of the
                    // shared status table.
                    card.AddComponentParameter(12, "ShowTmAddrPoint", (bool?)true);
                    card.CloseComponent();
                    return;
                }
                card.OpenElement(13, "div");
                card.AddContent(14, L.TmTree_NoStatuses);
                card.CloseElement();
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Null while loading or after a failed fetch. An empty list is valid and selects the "no
    /// statuses" message.
    /// </summary>
    private List<TmStatus>? _statuses = null;

    private readonly List<Models.LinkModel> _breadcrumbs =
    [
        new()
        {
            Text = L.TmTree_Breadcrumb_BaseRoot,
            HRef = "/tm-tree"
        },
    ];
}
