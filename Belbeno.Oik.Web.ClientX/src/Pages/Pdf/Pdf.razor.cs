/*
 * Shows one document's PDF in a Telerik viewer with a fixed toolbar, and is hosted by the PDF
 * pages, which pass it DocId. OnParametersSetAsync fetches the document name and PDF bytes through
 * the API, sets the title and the shared PDF context, and stores the bytes; BuildRenderTree shows
 * a busy indicator until the bytes are there.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Pdf
{
    /// <inheritdoc />
    [Authorize]
    public class Pdf : OikComponent
    {
        /// <summary>
        /// Id документа
        /// </summary>
        [Parameter] [EditorRequired] public Guid DocId { get; set; }

        [Inject] private IOikHttpApi Api { get; set; }
        [Inject] private IInfrastructure Infrastructure { get; set; }

        /// <summary>
        /// PDF bytes shown by the viewer; null means not loaded yet or failed, and the busy
        /// indicator is shown instead.
        /// </summary>
        private byte[] _pdfSource;
        /// <summary>
        /// Id whose content was last requested; compared with DocId to skip reloading when
        /// parameters are set again for the same document.
        /// </summary>
        private Guid _loadedDocId;


        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_pdfSource == null)
            {
                builder.OpenComponent<BusyIndicator>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<TelerikPdfViewer>(1);
            builder.AddComponentParameter(2, "Data", _pdfSource);
            builder.AddComponentParameter(3, "Width", "100%");
            builder.AddComponentParameter(4, "Height", "100%");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildToolBar);
            builder.CloseComponent();
        }


        private static void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PdfViewerToolBar>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildToolBarTools);
            builder.CloseComponent();
        }


        /// <summary>
        /// Tools in display order, with spacers separating the pager, the zoom and selection tools,
        /// and the search, download and print tools.
        /// </summary>
        private static void BuildToolBarTools(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PdfViewerToolBarPagerTool>(0);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarSpacer>(1);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarZoomTool>(2);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarSelectionTool>(3);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarSpacer>(4);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarSearchTool>(5);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarDownloadTool>(6);
            builder.CloseComponent();
            builder.OpenComponent<PdfViewerToolBarPrintTool>(7);
            builder.CloseComponent();
        }


        /// <inheritdoc />
        protected override async Task OnParametersSetAsync()
        {
            // The router reuses this component for another document, so load it again.
            if (DocId == _loadedDocId)
                return;
            // Recorded before loading, so a failed load is not retried for the same DocId;
            // _pdfSource stays null and the busy indicator remains.
            _loadedDocId = DocId;
            // Clearing the old bytes makes the next render show the busy indicator instead of the
            // previous document.
            _pdfSource = null;

            try
            {
                var docName = await Api.GetDocumentName(DocId);
                SetTitle(docName);
                // Set before the content request, so it holds this document's id and name even if
                // fetching the PDF then fails.
                Infrastructure.PdfContext = new PdfContext { DocId = DocId, Name = docName };

                _pdfSource = await Api.GetPdfContent(DocId);
            }
            catch (Exception)
            {
                Infrastructure.ShowToastError(L.Query_Error);
            }
        }
    }
}
