/*
 * Page at /tm-tree that loads the channel list once, on initialization, and shows it in a Telerik
 * list view inside a surface card. A vertical breadcrumb sidebar beside the list holds only the
 * root entry. While _channels is null a busy indicator is rendered instead of the content. A
 * failed load leaves _channels null, so the indicator stays on screen and an error toast is shown.
 * Each channel row links to /tm-tree/{ChannelId}, which is the route of the RTU page. A successful
 * load also clears Infrastructure.TmTreeContext.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTree;
#pragma warning disable BL0005

[Authorize]
[Route("/tm-tree")]
public class TmTreeChannelsPage : Shared.OikPage
{
    [Inject] private IInfrastructure Infrastructure { get; set; } = default!;
    [Inject] private IOikHttpApi Api { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        SetTitleAndIcon(L.Nav_TmTree, Models.PageIcon.TmTree);
        try
        {
            _channels = await Api.GetTmChannels();
            // The tree context is cleared only after the fetch succeeds. If the fetch throws, any
            // context set earlier is left as it was.
            Infrastructure.TmTreeContext = null;
        }
        catch (Exception)
        {
            // _channels is not assigned here, so BuildRenderTree keeps showing the busy indicator.
            ShowToastError(L.TmTree_LoadingError);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Defines the .no-background class that the list view receives through its Class
        // parameter, which keeps the card's background visible behind the rows.
        builder.AddMarkupContent(0, "<style>\r\n    .no-background {\r\n        background-color: transparent;\r\n    }\r\n        \r\n</style>");
        // Null means the load has not finished or has failed. An empty list is not null and
        // renders an empty list view.
        if (_channels == null)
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
                card.OpenComponent<TelerikListView<TmChannel>>(11);
                card.AddComponentParameter(12, "Data", _channels);
                card.AddComponentParameter(13, "Class", "no-background");
                // The template is called once per channel and builds a row: the channel number in
                // a narrow centred column, then the name as a link.
                card.AddComponentParameter(14, "Template", (RenderFragment<TmChannel>)(channel => item =>
                {
                    item.OpenElement(15, "div");
                    item.AddAttribute(16, "class", "flex");
                    item.OpenElement(17, "div");
                    item.AddAttribute(18, "class", "w-20 text-center");
                    item.OpenComponent<SecondaryNumber>(19);
                    item.AddAttribute(20, "ChildContent", (RenderFragment)(number => number.AddContent(21, channel.ChannelId)));
                    item.CloseComponent();
                    item.CloseElement();
                    item.AddMarkupContent(22, "\r\n                    ");
                    item.OpenElement(23, "div");
                    item.AddAttribute(24, "class", "w-80");
                    item.OpenElement(25, "a");
                    // For example, ChannelId 5 gives "/tm-tree/5", which matches the
                    // {channelId:int} route of TmTreeRtusPage.
                    item.AddAttribute(26, "href", "/tm-tree/" + channel.ChannelId);
                    item.AddContent(27, channel.Name);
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
    /// Starts as null so the first render shows the busy indicator. It is assigned only by a
    /// successful fetch.
    /// </summary>
    private List<TmChannel>? _channels = null;

    /// <summary>
    /// The root crumb has no HRef because this page is the root of the tree.
    /// </summary>
    private readonly List<Models.LinkModel> _breadcrumbs =
    [
        new()
        {
            Text = L.TmTree_Breadcrumb_BaseRoot,
        }
    ];
}
