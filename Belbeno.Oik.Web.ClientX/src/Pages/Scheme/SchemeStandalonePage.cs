using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme
{
    /// <summary>
    /// The scheme under StandaloneLayout on its own "/sa/" route (the pages menu links here in that
    /// layout), as the standalone SVG page does for SVG; only for signed-in users.
    /// </summary>
    [Authorize]
    [Layout(typeof(StandaloneLayout))]
    [Route("/sa/scheme/{docId:guid}/{pageId:int?}")]
    public class SchemeStandalonePage : OikStandalonePage
    {
        [Parameter] public Guid DocId { get; set; }
        [Parameter] public int? PageId { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Scheme>(0);
            builder.AddComponentParameter(1, "DocId", DocId);
            builder.AddComponentParameter(2, "PageId", PageId);
            builder.CloseComponent();
        }

        protected override Task OnInitializedAsync()
        {
            SetTitle(L.DocType_Scheme);
            return Task.CompletedTask;
        }
    }
}
