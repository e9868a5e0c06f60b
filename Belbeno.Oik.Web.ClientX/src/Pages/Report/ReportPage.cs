/*
 * Routed page for a report GUID in the URL. It renders the Report component with the route's
 * DocId, so Report reloads when the route changes. On initialization it sets the generic report
 * title and the report page icon; loading and errors are handled inside Report.
 */
using Belbeno.Oik.Web.ClientX.Models;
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
    [Route("/report/{docId:guid}")]
    public class ReportPage : OikPage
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
            SetTitleAndIcon(L.DocType_Report, PageIcon.Report);

            return Task.CompletedTask;
        }
    }
}
