/*
 * Renders the Report component for the GUID given in a separate standalone route, under the
 * standalone layout, passing DocId through unchanged. Unlike the regular report page, it sets only
 * a title and no page icon; Report itself handles loading, errors and DocId changes.
 */
using Belbeno.Oik.Web.ClientX.Shared;
using L = Belbeno.Oik.Web.ClientX.Resources.Localization.L;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.ClientX.Pages.Report
{
    [Authorize]
    [Layout(typeof(StandaloneLayout))]
    [Route("/sa/report/{docId:guid}")]
    public class ReportStandalonePage : OikStandalonePage
    {
        [Parameter] public Guid DocId { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Report>(0);
            builder.AddComponentParameter(1, "DocId", DocId);
            builder.CloseComponent();
        }

        protected override Task OnInitializedAsync()
        {
            SetTitle(L.DocType_Report);

            return Task.CompletedTask;
        }
    }
}
