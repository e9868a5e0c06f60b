/*
 * Routes authorized requests for /svg/{guid} to a page that renders one Svg component, passes it
 * the DocId taken from the route, and sets the page title and icon when it is initialized.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Pages.Svg
{
    [Authorize]
    [Route("/svg/{docId:guid}")]
    public class SvgPage : OikPage
    {
        [Parameter]
        public Guid DocId { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Svg>(0);
            // The :guid route constraint ensures that DocId is always a parsed Guid before it is
            // forwarded to the Svg component.
            builder.AddComponentParameter(1, nameof(Svg.DocId), DocId);
            builder.CloseComponent();
        }

        protected override Task OnInitializedAsync()
        {
            SetTitleAndIcon(L.DocType_Svg, PageIcon.Svg);

            return Task.CompletedTask;
        }
    }
}
