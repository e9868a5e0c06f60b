/*
 * Routed page that hosts the Pdf component for the document id in the URL, inside the normal page
 * layout, with a generic PDF title and icon.
 */
using Belbeno.Oik.Web.ClientX.Models;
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
    [Route("/pdf/{docId:guid}")]
    public class PdfPage : OikPage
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
            // Runs once per instance, so when only DocId changes this title is not reset; Pdf
            // reloads and retitles itself from the document name.
            SetTitleAndIcon(L.DocType_Pdf, PageIcon.Pdf);
            return Task.CompletedTask;
        }
    }
}
