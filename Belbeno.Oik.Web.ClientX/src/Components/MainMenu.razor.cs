/*
 * Renders the application's slide-out navigation panel when the configured location is not None.
 * The panel's side comes from the app configuration, and its links come from the page contexts
 * held by the injected infrastructure object. Fixed pages always get an entry, and some of those
 * links carry the last selected item in their path. Document entries for scheme, CIM, SVG, report,
 * PDF and Excel appear only while their context is set. OnInitialized subscribes to
 * PageContextEvent so every context change triggers a re-render, and Dispose removes the same
 * handler. The panel markup starts with the hidden class, and a click on it asks the JS interop
 * layer to hide it.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class MainMenu : ComponentBase, IDisposable
{
    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject]
    private IJsInterop JsInterop { get; set; } = null!;
    [Inject]
    private IEventBus EventBus { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var location = Infrastructure.AppConfig.MainMenu.Location;
        // With the location set to None nothing is emitted at all, though the event subscription
        // stays active and keeps requesting renders.
        if (location == MainMenuLocation.None)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", "main-menu");
        builder.AddAttribute(2, "class", "hidden fixed inset-0 z-50 bg-black/25");
        // The handler sits on the full-screen backdrop, and clicks inside the panel bubble up to
        // it, so picking an item closes the menu just as clicking outside does.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));

        builder.OpenElement(4, "div");
        var side = location == MainMenuLocation.Left
            ? "left-0 animate-sidebar-nav-slide-left"
            : "right-0 animate-sidebar-nav-slide-right";
        // The side choice sets both the anchoring edge and the matching slide-in animation, and
        // the top offset leaves the header row uncovered.
        builder.AddAttribute(5, "class", "fixed w-[250px] top-12 bottom-0 overflow-auto \r\n              bg-header-bg\r\n              " + side);

        // Each AddMenuItem call consumes four sequence numbers, from sequence to sequence+3, so
        // this item uses 6–9, the whitespace after it takes 10 and the next item starts at 11.
        AddMenuItem(builder, 6, "/", Localization.L.Nav_Home, "Home");
        builder.AddMarkupContent(10, "\r\n\r\n    ");
        AddMenuItem(builder, 11, "/documents", Localization.L.Nav_DocumentCatalog, "DocumentCatalog");
        builder.AddMarkupContent(15, "\r\n\r\n    ");
        AddMenuItem(builder, 16, "/alerts", Localization.L.Nav_AlertsMonitor, "Alerts");
        builder.AddMarkupContent(20, "\r\n\r\n    ");
        AddMenuItem(builder, 21, "/events-archive", Localization.L.Nav_EventsArchive, "EventsArchive");
        builder.AddMarkupContent(25, "\r\n\r\n    ");
        AddMenuItem(builder, 26, "/tm-status-lookup", Localization.L.Nav_TmStatusLookup, "TmStatusLookup");
        builder.AddMarkupContent(30, "\r\n\r\n    ");
        AddMenuItem(builder, 31, "/tm-analog-lookup", Localization.L.Nav_TmAnalogLookup, "TmAnalogLookup");
        builder.AddMarkupContent(35, "\r\n\r\n    ");
        // When TmTreeContext is null the null-conditional yields null, which string concatenation
        // treats as empty, giving plain "/tm-tree".
        AddMenuItem(builder, 36, "/tm-tree" + Infrastructure.TmTreeContext?.TmTreePath, Localization.L.Nav_TmTree, "TmTree");
        builder.AddMarkupContent(40, "\r\n\r\n    ");
        // The tree browser reuses the TmTree icon.
        AddMenuItem(builder, 41, "/tm-tree-browser", Localization.L.Nav_TmTreeBrowser, "TmTree");
        builder.AddMarkupContent(45, "\r\n\r\n    ");

        var selectedTagListId = Infrastructure.TmTagListsContext?.SelectedId;
        // No selection gives "/tm-tag-list", and a selected id of 7 gives "/tm-tag-list/7".
        var tagListHref = "/tm-tag-list" + (selectedTagListId.HasValue ? "/" + selectedTagListId.ToString() : "");
        AddMenuItem(builder, 46, tagListHref, Localization.L.Nav_TmTagLists, "TmTagList");
        builder.AddMarkupContent(50, "\r\n\r\n    ");
        AddMenuItem(builder, 51, "/placards", Localization.L.Nav_Placards, "Placards");
        builder.AddMarkupContent(55, "\r\n\r\n    ");

        var chartContext = Infrastructure.ChartContext;
        // The chart link reopens the last chart string, and with no chart context or an empty
        // string it is just "/chart".
        var chartHref = "/chart" + (chartContext != null && chartContext.TmString != string.Empty ? "/" + chartContext.TmString : "");
        AddMenuItem(builder, 56, chartHref, Localization.L.Nav_Chart, "Chart");

        var schemeContext = Infrastructure.SchemeContext;
        if (schemeContext != null)
        {
            // DocId 12 with PageId 3 gives "/scheme/12/3", while a PageId of 0 or less drops the
            // page, giving "/scheme/12". The link title is the document name rather than a
            // localized label.
            var schemeHref = schemeContext.PageId > 0
                ? $"/scheme/{schemeContext.DocId}/{schemeContext.PageId}"
                : $"/scheme/{schemeContext.DocId}";
            AddMenuItem(builder, 60, schemeHref, schemeContext.Name, "Scheme");
        }
        // Each optional item keeps its own fixed sequence range, so an earlier item being absent
        // does not shift later ones and the renderer diffs them correctly.
        if (Infrastructure.CimSchemeContext != null)
        {
            AddMenuItem(builder, 64, $"/cim/{Infrastructure.CimSchemeContext.DocId}", Infrastructure.CimSchemeContext.Name, "CimScheme");
        }
        if (Infrastructure.SvgContext != null)
        {
            AddMenuItem(builder, 68, $"/svg/{Infrastructure.SvgContext.DocId}", Infrastructure.SvgContext.Name, "Svg");
        }
        if (Infrastructure.ReportContext != null)
        {
            AddMenuItem(builder, 72, $"/report/{Infrastructure.ReportContext.DocId}", Infrastructure.ReportContext.Name, "Report");
        }
        if (Infrastructure.PdfContext != null)
        {
            AddMenuItem(builder, 76, $"/pdf/{Infrastructure.PdfContext.DocId}", Infrastructure.PdfContext.Name, "Pdf");
        }
        if (Infrastructure.ExcelDashboardContext != null)
        {
            AddMenuItem(builder, 80, $"/excel/{Infrastructure.ExcelDashboardContext.DocId}", Infrastructure.ExcelDashboardContext.Name, "ExcelDashboard");
        }

        builder.OpenComponent<MainMenuSeparator>(84);
        builder.CloseComponent();
        builder.AddMarkupContent(85, "\r\n    \r\n    ");
        // An empty icon name makes MainMenuItem draw a blank spacer instead of an image.
        AddMenuItem(builder, 86, "/about", Localization.L.Nav_About, "");
        builder.AddMarkupContent(90, "\r\n    \r\n    ");
        AddMenuItem(builder, 91, "/whats-new", Localization.L.Nav_WhatsNew, "");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The caller passes the sequence numbers in so that each call site keeps stable, distinct
    /// numbers in the parent's render tree.
    /// </summary>
    private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string href, string title, string icon)
    {
        builder.OpenComponent<MainMenuItem>(sequence);
        builder.AddComponentParameter(sequence + 1, nameof(MainMenuItem.Href), href);
        builder.AddComponentParameter(sequence + 2, nameof(MainMenuItem.Title), title);
        builder.AddComponentParameter(sequence + 3, nameof(MainMenuItem.Icon), icon);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Page contexts are read only during render, so re-rendering on each PageContextEvent is
        // what keeps the contextual links current.
        EventBus.Subscribe<PageContextEvent>(UpdateContext);
    }
    private void UpdateContext(PageContextEvent a)
    {
        StateHasChanged();
    }
    private void Hide()
    {
        // Passing false asks the script side to hide the panel again.
        JsInterop.ToggleMainMenu(false);
    }
    public void Dispose()
    {
        // This must undo the subscription made in OnInitialized, or the bus would keep calling
        // StateHasChanged on a disposed component.
        EventBus.Unsubscribe<PageContextEvent>(UpdateContext);
    }
}
