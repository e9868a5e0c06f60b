/*
 * Shows an Excel dashboard document in a browser spreadsheet widget created through JS interop,
 * unless the ExcelDashboard feature is disabled. When DocId changes, parameter handling tears down
 * any existing spreadsheet and sets the page title. It then stores the id and name in
 * Infrastructure.ExcelDashboardContext and downloads the workbook bytes. Rendering shows a busy
 * indicator until the bytes arrive, then a div whose id the after-render step hands to
 * InitSpreadsheet together with the bytes.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Belbeno.Oik.Web.Shared;

namespace Belbeno.Oik.Web.ClientX.Pages.Dashboards;

[Authorize]
[Route("/excel/{docId:guid}")]
public class ExcelDashboardPage : OikPage, IAsyncDisposable
{
    private readonly string _spreadsheetId = "spreadsheet";
    private byte[]? _sheetSource;
    /// <summary>
    /// Starts as Guid.Empty, so a DocId of Guid.Empty counts as already loaded and nothing is
    /// fetched.
    /// </summary>
    private Guid _loadedDocId;
    /// <summary>
    /// Set once the JS spreadsheet exists, so a document change destroys it and later renders do
    /// not create it twice.
    /// </summary>
    private bool _spreadsheetInitialised;

    [Parameter] public Guid DocId { get; set; }

    [Inject] private IOikHttpApi Api { get; set; } = null!;
    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private IJsInterop JsInterop { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The disabled check comes before anything else, so no spreadsheet div is ever rendered in
        // that case.
        if (Feature.ExcelDashboard.IsDisabled)
        {
            builder.OpenComponent<CenteredErrorMessage>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(2, "Сводные панели Excel пока не поддерживаются")));
            builder.CloseComponent();
            return;
        }

        if (_sheetSource == null)
        {
            builder.OpenComponent<BusyIndicator>(3);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "w-screen h-full");
        builder.AddAttribute(6, "id", _spreadsheetId);
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (DocId == _loadedDocId)
            return;
        _loadedDocId = DocId;
        // Clearing the source brings back the busy indicator and keeps OnAfterRenderAsync from
        // initialising with the previous workbook.
        _sheetSource = null;
        if (_spreadsheetInitialised)
        {
            _spreadsheetInitialised = false;
            await JsInterop.DestroySpreadsheet(_spreadsheetId);
        }

        SetTitleAndIcon(L.DocType_ExcelDashboard, PageIcon.ExcelDashboard);

        try
        {
            var name = await Api.GetDocumentName(DocId);
            SetTitle(name);
            Infrastructure.ExcelDashboardContext = new ExcelDashboardContext { DocId = DocId, Name = name };
            _sheetSource = await Api.GetExcelDashboardContent(DocId);
        }
        catch (Exception)
        {
            // On failure _sheetSource stays null, so the page keeps the busy indicator and never
            // initialises a spreadsheet.
            ShowToastError("Ошибка загрузки сводной панели Excel");
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The target div only exists once _sheetSource is set.
        if (_sheetSource == null || _spreadsheetInitialised)
            return;

        // Runs once per loaded document, so rerenders keep the existing spreadsheet.
        _spreadsheetInitialised = true;
        await JsInterop.InitSpreadsheet(_spreadsheetId, _sheetSource);
    }

    public async ValueTask DisposeAsync()
    {
        // Destroy is called whether or not a spreadsheet was created.
        await JsInterop.DestroySpreadsheet(_spreadsheetId);
    }
}
