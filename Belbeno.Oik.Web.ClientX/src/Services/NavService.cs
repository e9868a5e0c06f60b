/*
 * Moves the Blazor client between pages, either by navigating directly or by first storing a
 * context object on the shared infrastructure and then navigating to a route that carries only a
 * document id. Document openers parse an id, ask the API for the document type and map it to a
 * route, reporting each failure as a toast error. Scheme and report openers query the API for
 * candidates, take a single match directly or let the user pick among several in a dialog. Reports
 * built from bulk data serialize it, upload it as a temp file under a new id and hand that id over
 * through ReportContext.
 */
using Microsoft.AspNetCore.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Reports;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using System.Text.Json;

namespace Belbeno.Oik.Web.ClientX.Services;

public class NavService : INavService
{
    private readonly NavigationManager _navigationManager;
    private readonly IJsInterop _jsInterop;
    private readonly IInfrastructure _infrastructure;
    private readonly IOikHttpApi _api;

    public NavService(
        NavigationManager navigationManager,
        IJsInterop jsInterop,
        IInfrastructure infrastructure,
        IOikHttpApi api)
    {
        _navigationManager = navigationManager;
        _jsInterop = jsInterop;
        _infrastructure = infrastructure;
        _api = api;
    }


    public void Refresh()
    {
        // Reloading the current Uri with forceLoad true makes the browser fetch the page again
        // instead of doing a client-side route change, so all in-memory client state is rebuilt.
        _navigationManager.NavigateTo(_navigationManager.Uri, forceLoad: true);
    }


    public void OpenSchemeAndHighlightElement(Guid docId, int elementId)
    {
        // The route holds only the document id, so the element to highlight travels through
        // SchemeContext, which is assigned before navigating.
        _infrastructure.SchemeContext = new SchemeContext { DocId = docId, ElementToHighlight = elementId };
        _navigationManager.NavigateTo($"/scheme/{docId}", forceLoad: false);
    }


    public void OpenEventsArchive(TmAddr tmAddr)
    {
        // A single address is stored as its ToString form; the list overload joins the same forms
        // with commas, so one address and a one-item list give the same TmAddrList.
        _infrastructure.EventsArchiveContext = new EventsArchiveContext { TmAddrList = tmAddr.ToString() };
        _navigationManager.NavigateTo("/events-archive", forceLoad: false);
    }


    public void OpenEventsArchive(List<TmAddr> tmAddrList)
    {
        _infrastructure.EventsArchiveContext = new EventsArchiveContext { TmAddrList = string.Join(',', tmAddrList) };
        _navigationManager.NavigateTo("/events-archive", forceLoad: false);
    }


    public void OpenChart(TmAddr tmAddr)
    {
        // Unlike the events archive, chart addresses go into the path itself and use ToUrlString
        // rather than ToString.
        _navigationManager.NavigateTo("/chart/" + tmAddr.ToUrlString(), forceLoad: false);
    }


    public void OpenChart(List<TmAddr> tmAddrList)
    {
        // Addresses a and b give "/chart/" + a.ToUrlString() + "," + b.ToUrlString(); an empty
        // list gives just "/chart/".
        _navigationManager.NavigateTo("/chart/" + string.Join(',', tmAddrList.Select(x => x.ToUrlString())), forceLoad: false);
    }


    public async Task OpenDocumentInThisTab(string docIdString)
    {
        // An unparsable id is reported here and never reaches the API.
        if (!Guid.TryParse(docIdString, out var docId))
        {
            _infrastructure.ShowToastError(L.NavService_Error_InvalidDocumentId);
            return;
        }

        await OpenDocumentInThisTab(docId);
    }


    public async Task OpenDocumentInThisTab(Guid docId)
    {
        DocumentType documentType;
        // Any exception from GetDocumentInfo is shown as "document not found"; only the middle
        // tuple element, the document type, is kept.
        try
        {
            (_, documentType, _) = await _api.GetDocumentInfo(docId);
        }
        catch
        {
            _infrastructure.ShowToastError(L.NavService_Error_DocumentNotFound);
            return;
        }

        // A null or empty uri means DocumentUtil produced no route for this document type.
        var uri = DocumentUtil.GetUri(documentType, docId);
        if (string.IsNullOrEmpty(uri))
        {
            _infrastructure.ShowToastError(L.NavService_Error_DocumentError);
            return;
        }
        _navigationManager.NavigateTo(uri, forceLoad: false);
    }


    public async Task OpenDocumentInNewTab(string docIdString)
    {
        if (!Guid.TryParse(docIdString, out var docId))
        {
            _infrastructure.ShowToastError(L.NavService_Error_InvalidDocumentId);
            return;
        }

        await OpenDocumentInNewTab(docId);
    }


    public async Task OpenDocumentInNewTab(Guid docId)
    {
        DocumentType documentType;
        try
        {
            (_, documentType, _) = await _api.GetDocumentInfo(docId);
        }
        catch
        {
            _infrastructure.ShowToastError(L.NavService_Error_DocumentNotFound);
            return;
        }

        var uri = DocumentUtil.GetUri(documentType, docId);
        if (string.IsNullOrEmpty(uri))
        {
            _infrastructure.ShowToastError(L.NavService_Error_DocumentError);
            return;
        }
        // Same lookup as the in-tab version, but "sa" is prepended to the route with no separator
        // before it is opened through JS interop.
        OpenUriInNewTab("sa" + uri);
    }


    public async Task OpenDocumentInOverview(string docIdString)
    {
        if (!Guid.TryParse(docIdString, out var docId))
        {
            _infrastructure.ShowToastError(L.NavService_Error_InvalidDocumentId);
            return;
        }

        await OpenDocumentInOverview(docId);
    }


    public async Task OpenDocumentInOverview(Guid docId)
    {
        DocumentType documentType;
        try
        {
            (_, documentType, _) = await _api.GetDocumentInfo(docId);
        }
        catch
        {
            _infrastructure.ShowToastError(L.NavService_Error_DocumentNotFound);
            return;
        }

        // No route is built here; the infrastructure gets the id and resolved type and does the
        // opening itself.
        _infrastructure.OpenDocumentInOverview(docId, documentType);
    }


    public void OpenUri(string uri)
    {
        _navigationManager.NavigateTo(uri, forceLoad: false);
    }


    public bool TryNavigateToDifferentHomePage()
    {
        // A null, blank or "/" setting means there is no different home page, and the caller
        // learns this from the false result.
        var uri = _infrastructure.AppConfig.HomePageUri;
        if (string.IsNullOrWhiteSpace(uri) || uri == "/")
        {
            return false;
        }
        // A value such as "dashboard" becomes "/dashboard" so it is resolved from the site root.
        if (!uri.StartsWith('/'))
        {
            uri = "/" + uri;
        }
        // replace: true swaps the current history entry, so Back does not return to the page that
        // was left.
        _navigationManager.NavigateTo(uri, forceLoad: false, replace: true);
        return true;
    }


    public void OpenUriInNewTab(string uri)
    {
        _jsInterop.OpenUriInNewBrowserTab(uri);
    }


    public void OpenRemoteUrlInNewTab(string url)
    {
        _jsInterop.OpenRemoteUrlInNewBrowserTab(url);
    }


    public void OpenComponentInOverview(Type componentType)
    {
        _infrastructure.OpenComponentInOverview(componentType);
    }


    public async Task OpenScheme(TmAddr tmAddr)
    {
        var schemes = await _api.FindSchemesByTmAddr(tmAddr);
        Guid docId;
        // Zero matches gives a toast, one match opens directly, and more than one asks the user.
        switch (schemes.Count)
        {
            case 0:
                _infrastructure.ShowToastError(L.NavService_Error_SchemeNotFound);
                return;


            case 1:
                docId = schemes[0].Id;
                break;

            default:
                // The dialog lists scheme names in the same order as schemes, so the returned
                // index is looked up in that list.
                var (isSelected, selectedIndex) = await _infrastructure.SelectAsync(
                    new SelectDialogModel(
                        L.NavService_SelectScheme,
                        L.NavService_OpenScheme,
                        schemes.Select(s => s.Name)));

                if (!isSelected)
                {
                    return;
                }

                // A cancelled dialog or an index outside the list leaves without a message and
                // without navigating.
                var scheme = schemes.ElementAtOrDefault(selectedIndex);
                if (scheme == null)
                {
                    return;
                }

                docId = scheme.Id;
                break;
        }

        // Highlights by TmAddrToHighlight, whereas OpenSchemeAndHighlightElement sets
        // ElementToHighlight.
        _infrastructure.SchemeContext = new SchemeContext { DocId = docId, TmAddrToHighlight = tmAddr };
        _navigationManager.NavigateTo($"/scheme/{docId}", forceLoad: false);
    }


    public async Task OpenReport(TmAddr tmAddr)
    {
        // A single address only offers HasSingleParameter reports; the list overload offers
        // HasMultipleParameters reports.
        var docId = await FindReportBySpecialty(ReportSpecialty.HasSingleParameter);
        if (!docId.HasValue)
        {
            return;
        }

        _infrastructure.ReportContext = new ReportContext { DocId = docId.Value, TmAddrList = new List<TmAddr> { tmAddr } };
        _navigationManager.NavigateTo($"/report/{docId}", forceLoad: false);
    }


    public async Task OpenReport(List<TmAddr> tmAddrList)
    {
        var docId = await FindReportBySpecialty(ReportSpecialty.HasMultipleParameters);
        if (!docId.HasValue)
        {
            return;
        }

        // ToList stores a new list, so later changes by the caller to tmAddrList do not alter the
        // context.
        _infrastructure.ReportContext = new ReportContext { DocId = docId.Value, TmAddrList = tmAddrList.ToList() };
        _navigationManager.NavigateTo($"/report/{docId}", forceLoad: false);
    }


    public async Task OpenReport(List<TmAlert> alerts)
    {
        // An empty list returns silently, before any report lookup and without a toast.
        if (alerts.Count == 0)
        {
            return;
        }

        await OpenReportWithDataId(ReportSpecialty.FromAlerts, alerts);
    }

    public async Task OpenReport(List<TmEventOrUserAction> events)
    {
        if (events.Count == 0)
        {
            return;
        }

        await OpenReportWithDataId(ReportSpecialty.FromEvents, events);
    }


    public async Task OpenReport(List<PlacardEntity> placards)
    {
        if (placards.Count == 0)
        {
            return;
        }

        // Placards, statuses and analogs are mapped to DTOs before serialization, while alerts and
        // events are serialized as they are.
        await OpenReportWithDataId(ReportSpecialty.FromPlacards, placards.Select(ReportPlacardDto.CreateFromPlacardEntity));
    }


    public async Task OpenReport(List<TmStatus> statuses)
    {
        if (statuses.Count == 0)
        {
            return;
        }

        await OpenReportWithDataId(ReportSpecialty.FromStatuses, statuses.Select(ReportTmStatusDto.CreateFromTmStatus));
    }


    public async Task OpenReport(List<TmAnalog> analogs)
    {
        if (analogs.Count == 0)
        {
            return;
        }

        await OpenReportWithDataId(ReportSpecialty.FromAnalogs, analogs.Select(ReportTmAnalogDto.CreateFromTmAnalog));
    }

    /// <summary>
    /// The lazy Select projections passed in are enumerated only when Serialize runs, which
    /// serializes the runtime type behind object.
    /// </summary>
    private async Task OpenReportWithDataId(ReportSpecialty specialty, object data)
    {
        var docId = await FindReportBySpecialty(specialty);
        if (!docId.HasValue)
        {
            return;
        }

        // A fresh Guid string names the uploaded file; the report page receives this id rather
        // than the data.
        var reportDataId = Guid.NewGuid().ToString();

        // Awaited before the context is set, so a failed upload throws out of the method and no
        // navigation happens.
        await _api.UploadTempFile(reportDataId, JsonSerializer.Serialize(data));

        _infrastructure.ReportContext = new ReportContext { DocId = docId.Value, ReportDataId = reportDataId };
        _navigationManager.NavigateTo($"/report/{docId}", forceLoad: false);
    }

    /// <summary>
    /// Returns null when nothing should be opened: no report found (with a toast), dialog
    /// cancelled, or a selected index outside the list (silently).
    /// </summary>
    private async Task<Guid?> FindReportBySpecialty(ReportSpecialty specialty)
    {
        var reports = await _api.FindReportsBySpecialty(specialty);

        switch (reports.Count)
        {
            case 0:
                _infrastructure.ShowToastError(L.NavService_Error_ReportNotFound);
                return null;


            case 1:
                return reports[0].Id;

            default:
                var (isSelected, selectedIndex) = await _infrastructure.SelectAsync(
                    new SelectDialogModel(
                        L.NavService_SelectReport,
                        L.NavService_OpenReport,
                        reports.Select(s => s.Name)));
                if (!isSelected)
                {
                    return null;
                }

                return reports.ElementAtOrDefault(selectedIndex)?.Id;
        }
    }
}
