// Stand-in for Telerik UI for Blazor: TelerikPdfViewer shows its Data (PDF bytes) in the browser's own PDF
// view inside a frame, with a download link; the toolbar tools are the browser view's own, so they draw nothing.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Telerik.Blazor.Components;

public class TelerikPdfViewer : TelerikComponentBase
{
    private ElementReference _frame;
    private byte[] _shown;

    [Inject] private IJSRuntime JS { get; set; }
    [Parameter] public byte[] Data { get; set; }

    private const string FileName = "document.pdf";
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-pdf-viewer"));
        b.AddAttribute(3, "style", Style("display:flex;flex-direction:column"));
        b.AddContent(4, ChildContent);
        if (Data != null)
        {
            b.OpenElement(5, "a");
            b.AddAttribute(6, "class", "k-button k-pdf-viewer-download");
            b.AddAttribute(7, "download", FileName);
            b.AddAttribute(8, "href", "data:application/pdf;base64," + Convert.ToBase64String(Data));
            b.AddContent(9, Msg("PdfViewer_Download", "Download"));
            b.CloseElement();
        }
        b.OpenElement(10, "iframe");
        b.AddAttribute(11, "class", "k-pdf-viewer-canvas");
        b.AddAttribute(12, "style", "flex:1 1 0;border:0;width:100%;min-height:20rem");
        b.AddElementReferenceCapture(13, e => _frame = e);
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Data == null || ReferenceEquals(Data, _shown)) return;
        _shown = Data;
        var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Telerik.UI.for.Blazor/pdfviewer.js");
        await module.InvokeVoidAsync("show", _frame, Convert.ToBase64String(Data));
    }
}

public class PdfViewerToolBar : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

/// <summary>
/// These toolbar tools render nothing here, where the real viewer draws a toolbar button for each;
/// paging, zoom, search and print are left to the browser's own PDF view in the frame.
/// </summary>
public class PdfViewerToolBarPagerTool : ComponentBase { }
public class PdfViewerToolBarSpacer : ComponentBase { }
public class PdfViewerToolBarZoomTool : ComponentBase { }
public class PdfViewerToolBarSelectionTool : ComponentBase { }
public class PdfViewerToolBarSearchTool : ComponentBase { }
public class PdfViewerToolBarDownloadTool : ComponentBase { }
public class PdfViewerToolBarPrintTool : ComponentBase { }
