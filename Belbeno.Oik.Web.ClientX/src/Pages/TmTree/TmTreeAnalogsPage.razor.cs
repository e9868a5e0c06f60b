/*
 * Shows the TmAnalog items for the channel and RTU given in the route. The flow mirrors the other
 * tree category pages: fetch, build breadcrumbs, record the position, then render. One API call
 * supplies the channel name, the RTU name and the list. A breadcrumb is added for each non-empty
 * name, and Infrastructure.TmTreeContext is set with category "a". BuildRenderTree shows a busy
 * indicator while _analogs is null, and afterwards the breadcrumb sidebar beside either the analog
 * table or an empty-list message.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTree;

[Authorize]
[Route("/tm-tree/{channelId:int}/{rtuId:int}/a")]
public class TmTreeAnalogsPage : OikPage
{
    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private IOikHttpApi Api { get; set; } = null!;

    /// <summary>
    /// Starts with only the root link. Later crumbs are appended once per instance, after the data
    /// arrives.
    /// </summary>
    private readonly List<LinkModel> _breadcrumbs = new()
    {
        new LinkModel { Text = L.TmTree_Breadcrumb_BaseRoot, HRef = "/tm-tree" },
    };

    /// <summary>
    /// Serves as the loading flag. Null renders the busy indicator, while an empty list renders the
    /// "no analogs" message.
    /// </summary>
    private List<TmAnalog>? _analogs = null;

    [Parameter]
    public int ChannelId { get; set; }

    /// <summary>
    /// Filled from the {rtuId:int} route segment, which only matches integers.
    /// </summary>
    [Parameter]
    public int RtuId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        SetTitleAndIcon(L.Nav_TmTree, PageIcon.TmTree);

        try
        {
            // The names and the list arrive in one response, so the breadcrumbs and the table
            // always describe the same load.
            var (channelName, rtuName, analogs) = await Api.GetTmAnalogs(ChannelId, RtuId);
            _analogs = analogs;

            // Empty names are skipped rather than shown as blank crumbs. With an empty channel
            // name and RTU "R2", the trail is root, R2, analogs label, and the R2 link still
            // includes ChannelId.
            if (!channelName.IsNullOrEmpty())
                _breadcrumbs.Add(new LinkModel { Text = channelName, HRef = $"/tm-tree/{ChannelId}" });

            if (!rtuName.IsNullOrEmpty())
                _breadcrumbs.Add(new LinkModel { Text = rtuName, HRef = $"/tm-tree/{ChannelId}/{RtuId}" });

            // The final crumb has no link because it marks the page being viewed.
            _breadcrumbs.Add(new LinkModel { Text = L.TmTree_Breadcrumb_Analogs });

            // CategoryId "a" is this route's suffix, so the stored context leads back to this
            // page.
            Infrastructure.TmTreeContext = new TmTreeContext
            {
                ChannelId = ChannelId,
                RtuId = RtuId,
                CategoryId = "a",
            };
        }
        catch (Exception)
        {
            // If the exception comes from the API call, _analogs stays null. The page then keeps
            // showing the busy indicator, and the toast is the only sign of failure.
            ShowToastError(L.TmTree_LoadingError);
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_analogs == null)
        {
            __builder.OpenComponent<BusyIndicator>(0);
            __builder.CloseComponent();
            return;
        }
        __builder.OpenComponent<SurfaceContainer>(1);
        // The numeric arguments are Blazor sequence numbers used for diffing. Edits must keep them
        // unique within this method.
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<SurfaceSidebar>(3);
            __builder2.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<BreabcrumbsVertical>(5);
                __builder3.AddComponentParameter(6, "Breadcrumbs", _breadcrumbs);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(7, "\r\n    ");
            __builder2.OpenComponent<SurfaceCard>(8);
            __builder2.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // _analogs is known to be non-null here because of the early return.
                // TableTmAnalogs receives the list with ShowTmAddrPoint enabled.
                if (_analogs.Count > 0)
                {
                    __builder3.OpenComponent<TableTmAnalogs>(10);
                    __builder3.AddComponentParameter(11, "Analogs", _analogs);
                    __builder3.AddComponentParameter(12, "ShowTmAddrPoint", true);
                    __builder3.CloseComponent();
                }
                else
                {
                    __builder3.OpenElement(13, "div");
                    __builder3.AddContent(14, L.TmTree_NoAnalogs);
                    __builder3.CloseElement();
                }
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
