/*
 * Declares navigation between the client's pages and documents. It opens schemes with a
 * highlighted element, events archives, charts and reports for one address or a list of them.
 * Documents open in this tab, a new tab or the overview, by Guid or by its string form.
 */
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

/// <summary>Navigation between the client's pages and documents.</summary>
public interface INavService
{
    void Refresh();
    void OpenSchemeAndHighlightElement(Guid docId, int elementId);
    void OpenEventsArchive(TmAddr tmAddr);
    void OpenEventsArchive(List<TmAddr> tmAddrList);
    void OpenChart(TmAddr tmAddr);
    void OpenChart(List<TmAddr> tmAddrList);
    /// <summary>
    /// The string overloads take the document id as text; the Guid ones take it parsed.
    /// </summary>
    Task OpenDocumentInThisTab(string docIdString);
    Task OpenDocumentInThisTab(Guid docId);
    Task OpenDocumentInNewTab(string docIdString);
    Task OpenDocumentInNewTab(Guid docId);
    Task OpenDocumentInOverview(string docIdString);
    Task OpenDocumentInOverview(Guid docId);
    void OpenUri(string uri);
    /// <summary>
    /// Returns whether it navigated, so the caller can tell whether anything happened.
    /// </summary>
    bool TryNavigateToDifferentHomePage();
    void OpenUriInNewTab(string uri);
    void OpenRemoteUrlInNewTab(string url);
    void OpenComponentInOverview(Type componentType);
    Task OpenScheme(TmAddr tmAddr);
    Task OpenReport(TmAddr tmAddr);
    Task OpenReport(List<TmAddr> tmAddrList);
    /// <summary>
    /// Reports also open for alerts, events, placards, statuses and analogs, chosen by the list's
    /// element type.
    /// </summary>
    Task OpenReport(List<TmAlert> alerts);
    Task OpenReport(List<TmEventOrUserAction> events);
    Task OpenReport(List<PlacardEntity> placards);
    Task OpenReport(List<TmStatus> statuses);
    Task OpenReport(List<TmAnalog> analogs);
}
