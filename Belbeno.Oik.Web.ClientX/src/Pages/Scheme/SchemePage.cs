/*
 * Routed page for a scheme document: it passes the document id and an optional page number from
 * the URL to the Scheme component and sets the page title and icon.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme
{
    [Authorize]
    [Route("/scheme/{docId:guid}/{pageId:int?}")]
    public class SchemePage : OikPage
    {
        [Parameter] public Guid DocId { get; set; }
        /// <summary>
        /// Null when the URL has no page segment, since the route's int constraint is optional.
        /// </summary>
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
            SetTitleAndIcon(L.DocType_Scheme, PageIcon.Scheme);
            return Task.CompletedTask;
        }
    }
}
