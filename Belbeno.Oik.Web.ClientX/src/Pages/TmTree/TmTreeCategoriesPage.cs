/*
 * Shows the three tag categories of one terminal, reached by channel and terminal ids from the
 * route, with a breadcrumb trail built from names the API returns. On a successful lookup it also
 * stores the ids in the shared infrastructure as the current tree context. On failure it only
 * shows an error toast and keeps the base breadcrumb.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTree;

[Authorize]
[Route("/tm-tree/{channelId:int}/{rtuId:int}")]
public partial class TmTreeCategoriesPage : OikPage
{
    private readonly List<LinkModel> _breadcrumbs =
    [
        new LinkModel
        {
            Text = L.TmTree_Breadcrumb_BaseRoot,
            HRef = "/tm-tree"
        },
    ];
    /// <summary>
    /// Rebuilt on every read from the current route values; for channel 3 and terminal 7 the
    /// statuses link is /tm-tree/3/7/s, with a and c for analogs and accums.
    /// </summary>
    private List<LinkModel> RtuTmCategories => [
        new LinkModel
        {
            Text = L.TmTree_Breadcrumb_Statuses,
            HRef = $"/tm-tree/{ChannelId}/{RtuId}/s"
        },
        new LinkModel
        {
            Text = L.TmTree_Breadcrumb_Analogs,
            HRef = $"/tm-tree/{ChannelId}/{RtuId}/a"
        },
        new LinkModel
        {
            Text = L.TmTree_Breadcrumb_Accums,
            HRef = $"/tm-tree/{ChannelId}/{RtuId}/c"
        },
    ];

    [Inject] private IInfrastructure Infrastructure { get; set; }
    [Inject] private IOikHttpApi Api { get; set; }

    [Parameter] public int ChannelId { get; set; }
    [Parameter] public int RtuId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        SetTitleAndIcon(L.Nav_TmTree, PageIcon.TmTree);

        try
        {
            var (channelName, rtuName) = await Api.GetTmCategories(ChannelId, RtuId);
            // Empty or missing names add no crumb, so the trail can skip the channel level.
            if (!channelName.IsNullOrEmpty())
            {
                _breadcrumbs.Add(new LinkModel
                {
                    Text = channelName,
                    HRef = $"/tm-tree/{ChannelId}"
                });
            }
            if (!rtuName.IsNullOrEmpty())
            {
                _breadcrumbs.Add(new LinkModel
                {
                    Text = rtuName
                });
            }

            // Set only after the names load, so a failed lookup leaves any earlier context in
            // place.
            Infrastructure.TmTreeContext = new TmTreeContext
            {
                ChannelId = ChannelId,
                RtuId = RtuId
            };
        }
        catch (Exception)
        {
            ShowToastError(L.TmTree_LoadingError);
        }
    }
}
