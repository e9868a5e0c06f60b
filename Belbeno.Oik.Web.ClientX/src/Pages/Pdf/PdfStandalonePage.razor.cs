/*
 * Standalone variant of the PDF page: the same Pdf component for the id in the URL, rendered in
 * StandaloneLayout under its own route.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.ClientX.Pages.Pdf
{
    /// <inheritdoc />
    [Authorize]
    [Layout(typeof(StandaloneLayout))]
    [Route("/sa/pdf/{docId:guid}")]
    public class PdfStandalonePage : OikStandalonePage
    {
        /// <summary>
        /// Id документа
        /// </summary>
        [Parameter] public Guid DocId { get; set; }


        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Pdf>(0);
            builder.AddComponentParameter(1, nameof(Pdf.DocId), DocId);
            builder.CloseComponent();
        }


        /// <inheritdoc />
        protected override Task OnInitializedAsync()
        {
            // Sets only a title, with no icon; like the main page, it runs once per instance while
            // Pdf handles a changed DocId.
            SetTitle(L.DocType_Pdf);
            return Task.CompletedTask;
        }
    }
}
