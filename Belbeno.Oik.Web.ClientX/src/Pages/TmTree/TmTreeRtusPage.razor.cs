/*
 * Page at /tm-tree/{channelId} that fetches the channel's name and its RTUs for the route's
 * ChannelId, then lists the RTUs the same way the channel page lists channels. The breadcrumb
 * sidebar starts with a link back to /tm-tree. After a successful fetch it gains the channel name
 * as a last entry without a link. Success also replaces Infrastructure.TmTreeContext with a
 * context that holds only this ChannelId. Each RTU row links to /tm-tree/{ChannelId}/{RtuId}.
 * While _rtus is null, including after a failed fetch, only a busy indicator and the style block
 * are rendered.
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
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTree;
#pragma warning disable BL0005

[Authorize]
[Route("/tm-tree/{channelId:int}")]
public class TmTreeRtusPage : Shared.OikPage
{
    [Inject] private IInfrastructure Infrastructure { get; set; } = default!;
    [Inject] private IOikHttpApi Api { get; set; } = default!;
    /// <summary>
    /// Bound from the route segment. The :int constraint means only integer segments reach this
    /// page.
    /// </summary>
    [Parameter] public int ChannelId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        SetTitleAndIcon(L.Nav_TmTree, Models.PageIcon.TmTree);
        try
        {
            // A single call returns both the channel name used for the breadcrumb and the RTU
            // list.
            var (channelName, rtus) = await Api.GetTmRtus(ChannelId);
            _rtus = rtus;
            // An empty or missing channel name adds no crumb, which leaves only the root link.
            if (!channelName.IsNullOrEmpty())
                _breadcrumbs.Add(new()
                {
                    Text = channelName,
                });

            // The context is set after the breadcrumbs are updated. If the fetch throws, this line
            // is skipped and the context keeps its previous value.
            Infrastructure.TmTreeContext = new()
            {
                ChannelId = ChannelId
            };
        }
        catch (Exception)
        {
            // _rtus stays null, so the page keeps showing the busy indicator under the error
            // toast.
            ShowToastError(L.TmTree_LoadingError);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    .no-background {\r\n        background-color: transparent;\r\n    }\r\n        \r\n</style>");
        if (_rtus == null)
        {
            builder.OpenComponent<BusyIndicator>(1);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<SurfaceContainer>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<SurfaceSidebar>(4);
            container.AddAttribute(5, "ChildContent", (RenderFragment)(sidebar =>
            {
                sidebar.OpenComponent<BreabcrumbsVertical>(6);
                sidebar.AddComponentParameter(7, "Breadcrumbs", _breadcrumbs);
                sidebar.CloseComponent();
            }));
            container.CloseComponent();
            container.AddMarkupContent(8, "\r\n    ");
            container.OpenComponent<SurfaceCard>(9);
            container.AddAttribute(10, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<TelerikListView<TmRtu>>(11);
                card.AddComponentParameter(12, "Data", _rtus);
                card.AddComponentParameter(13, "Class", "no-background");
                card.AddComponentParameter(14, "Template", (RenderFragment<TmRtu>)(rtu => item =>
                {
                    item.OpenElement(15, "div");
                    item.AddAttribute(16, "class", "flex");
                    item.OpenElement(17, "div");
                    item.AddAttribute(18, "class", "w-20 text-center");
                    item.OpenComponent<SecondaryNumber>(19);
                    item.AddAttribute(20, "ChildContent", (RenderFragment)(number => number.AddContent(21, rtu.RtuId)));
                    item.CloseComponent();
                    item.CloseElement();
                    item.AddMarkupContent(22, "\r\n                    ");
                    item.OpenElement(23, "div");
                    item.AddAttribute(24, "class", "w-80");
                    item.OpenElement(25, "a");
                    // The link uses the RTU's own ChannelId, not the page parameter. For example,
                    // ChannelId 5 and RtuId 12 give "/tm-tree/5/12".
                    item.AddAttribute(26, "href", "/tm-tree/" + rtu.ChannelId + "/" + rtu.RtuId);
                    item.AddContent(27, rtu.Name);
                    item.CloseElement();
                    item.CloseElement();
                    item.CloseElement();
                }));
                card.CloseComponent();
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Null until a successful fetch. The render method uses this to choose between the busy
    /// indicator and the list.
    /// </summary>
    private List<TmRtu>? _rtus = null;

    /// <summary>
    /// The root crumb links back to the channel page. OnInitializedAsync appends the channel crumb
    /// after it.
    /// </summary>
    private readonly List<Models.LinkModel> _breadcrumbs =
    [
        new()
        {
            Text = L.TmTree_Breadcrumb_BaseRoot,
            HRef = "/tm-tree"
        }
    ];
}
