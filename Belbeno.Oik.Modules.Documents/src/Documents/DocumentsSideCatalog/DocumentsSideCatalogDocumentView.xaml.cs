/*
 * Lists the document catalog in a paged, filterable grid. The view fits the pager to the grid
 * height and focuses the name filter. The view model's constructor starts an async load: each
 * document gets an auto tag for its type, those tags are collected and counted in AutoTags, and
 * then the custom tags are loaded. On first polling activation it wraps Catalog in a filtered
 * collection view, and it can pre-filter by the owning document's type. Every change to the name
 * or tag filter refreshes that view and recomputes which tags stay visible.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using AppBaseNs;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.GridView;
using Document = AppBaseNs.ShellServices.Document;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsSideCatalog;

public partial class DocumentsSideCatalogDocumentView
{
    public DocumentsSideCatalogDocumentView() => InitializeComponent();

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // This runs on every render pass, so focus returns to FilterName each time the view
        // redraws.
        FilterName.Focus();
    }

    private void Catalog_OnLoaded(object sender, RoutedEventArgs e) => UpdatePageSize();

    private void Catalog_OnSizeChanged(object sender, SizeChangedEventArgs e) => UpdatePageSize();

    private void UpdatePageSize()
    {
        // Reserves 10 pixels and gives each row 35. A 360-pixel grid gives (360-10)/35 = 10 rows,
        // and any height below 45 truncates to 0.
        CatalogPager.PageSize = (int)((Catalog.ActualHeight - 10) / 35);
    }
}

[AppBaseNs.Interfaces.RegularDocument(FactoryId = AppBaseNs.Interfaces.FactoryIds.DocumentsSideCatalog, DocumentType = typeof(IDocumentsSideCatalogDocument), FactoryName = "Каталог документов")]
[Export(typeof(IDocumentsSideCatalogDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DocumentsSideCatalogDocumentViewModel : Document, IDocumentsSideCatalogDocument
{
    private readonly AppBaseNs.Interfaces.IInfrastructure _infr;
    private readonly AppBaseNs.Interfaces.IShell _shell;
    private readonly DbService _dbService;

    public override AppBaseNs.Interfaces.PollingStartApproach PollingStartApproach => AppBaseNs.Interfaces.PollingStartApproach.InstantStart;

    private ICollectionView _catalogView;
    public ICollectionView CatalogView
    {
        get => _catalogView;
        private set => Set(ref _catalogView, value, nameof(CatalogView));
    }

    public IObservableCollection<DocumentEntity> Catalog { get; } = new BindableCollection<DocumentEntity>();

    public IObservableCollection<DocumentTag> FilterTags { get; } = new BindableCollection<DocumentTag>();
    public IObservableCollection<DocumentTag> CustomTags { get; } = new BindableCollection<DocumentTag>();
    public IObservableCollection<DocumentTag> AutoTags { get; } = new BindableCollection<DocumentTag>();

    [ImportingConstructor]
    public DocumentsSideCatalogDocumentViewModel(AppBaseNs.Interfaces.IInfrastructure infr, AppBaseNs.Interfaces.IShell shell, DbService dbService)
    {
        _infr = infr;
        _shell = shell;
        _dbService = dbService;
        DisplayName = "Каталог документов";
        // This runs as fire-and-forget from the constructor; load errors show up only as a toast.
        PopulateCatalogAndTags();
    }

    private async void PopulateCatalogAndTags()
    {
        try
        {
            // Auto tags are attached before the documents enter Catalog, so the grid never shows
            // untagged entries.
            var catalog = (await _dbService.GetDocumentsCatalog()).Select(d => d.MapToEntity()).ToList();
            foreach (var d in catalog)
                SetAutoTagsToDocument(d);

            Catalog.Clear();
            Catalog.AddRange(catalog);
            // Sorting waits until every document is processed, so the popularity counts are final.
            SortAutoTags();

            CustomTags.Clear();
            // The user's tag-order setting is passed through, so custom tags arrive in that order.
            CustomTags.AddRange((await _dbService.GetAllDocumentTags(_infr.DataContext.GetUserSettings().DocumentsTagsOrder)).Select(DocumentTag.CreateCustom));
        }
        catch (Exception e) { ShowToastError(e.Message); }
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        if (isFirst)
        {
            // The view exists only after first activation. Until then RefreshCatalogView skips the
            // refresh, and ToggleTagsVisibility shows every tag.
            CatalogView = CollectionViewSource.GetDefaultView(Catalog);
            CatalogView.Filter = DoFilterCatalogView;
            SetAutoTagBasedOnOwner();
        }
    }

    private void SetAutoTagBasedOnOwner()
    {
        if (!TryGetOwnerDocument(out var outerDoc))
            return;

        DocumentType dt;
        // Maps the owner's factory id to a document type. A null id or any unlisted id falls to
        // default and adds no tag. The first two ids also return without a tag.
        switch (outerDoc.FactoryId?.UInt32Value)
        {
            case 703:
            case 704:
                return;
            case 100:
                dt = DocumentType.Scheme;
                break;
            case 119:
                dt = DocumentType.Dashboard;
                break;
            case 111:
                dt = DocumentType.Table;
                break;
            case 705:
                dt = DocumentType.Note;
                break;
            case 410:
                dt = DocumentType.Report;
                break;
            case 702:
                dt = DocumentType.ExcelDashboard;
                break;
            case 701:
                dt = DocumentType.Text;
                break;
            case 706:
                dt = DocumentType.Spreadsheet;
                break;
            case 707:
                dt = DocumentType.Pdf;
                break;
            default:
                return;
        }

        // Going through AddTagToFilter means the catalog opens already narrowed to documents of
        // the owner's type.
        AddTagToFilter(DocumentTag.CreateAuto(Belbeno.Oik.Tm.Utils.EnumExtensions.GetDescription(dt)));
    }

    private bool TryGetOwnerDocument(out Document ownerDocument)
    {
        // Succeeds only when this view model sits in a SideScreen whose parent is a Document.
        if (Parent is SideScreen { Parent: Document doc })
        {
            ownerDocument = doc;
            return true;
        }

        ownerDocument = null;
        return false;
    }

    public void OpenDocument(DocumentEntity document)
    {
        // Holding the shell's alternative modifier opens the document in a new tab instead of
        // replacing the current one.
        if (_shell.IsAlternativeModifierOn())
            OpenDocumentInLocation(DocumentOpenLocation.NewTab, document);
        else
            OpenDocumentInLocation(DocumentOpenLocation.ThisTab, document);
    }

    public async void OpenDocumentInLocation(DocumentOpenLocation location, DocumentEntity document)
    {
        switch (location)
        {
            case DocumentOpenLocation.NewTab:
                await _shell.TryOpenDocument(DocumentOpenOptions.NewTab(), document.Id, document.DocType);
                break;
            case DocumentOpenLocation.ThisTab:
                // Inside a side screen, the owner's workspace holder is used, so the document
                // replaces the owner rather than the side panel.
                var wh = TryGetOwnerDocument(out var doc) ? doc.TryGetWorkspaceHolder() : TryGetWorkspaceHolder();
                await _shell.TryOpenDocument(DocumentOpenOptions.ThisTab(wh), document.Id, document.DocType);
                break;
            case DocumentOpenLocation.UniqueTab:
                await _shell.TryOpenDocument(DocumentOpenOptions.UniqueTab(), document.Id, document.DocType);
                break;
            case DocumentOpenLocation.Overview:
                // The modal service is chosen the same way: from the owner when there is one,
                // otherwise from this view model.
                var rms = TryGetOwnerDocument(out var doc2) ? doc2.GetRelevantModalService() : GetRelevantModalService();
                await _shell.TryOpenDocument(DocumentOpenOptions.Overview(rms), document.Id, document.DocType);
                break;
        }
    }

    private string _filterName;
    public string FilterName
    {
        get => _filterName;
        set
        {
            // Skips the refresh when the value has not changed.
            if (Equals(_filterName, value))
                return;

            _filterName = value;
            NotifyOfPropertyChange(() => HasAnyFilter);
            OnFilterNameChanged();
            NotifyOfPropertyChange(() => FilterName);
        }
    }

    public bool HasAnyFilter => !string.IsNullOrEmpty(FilterName) || FilterTags.Count > 0;

    private bool DoFilterCatalogView(object obj)
    {
        if (!(obj is DocumentEntity dEntity))
            return false;

        // Case-insensitive substring match; an empty filter matches every name. For example,
        // filter "plan" keeps "Main Plan".
        var hasName = string.IsNullOrEmpty(FilterName) || dEntity.Name.ContainsIgnoreCase(FilterName);
        var hasTags = dEntity.Tags.ContainsAllTags(FilterTags);

        // A document stays visible only when both the name test and the tag test pass.
        return hasName && hasTags;
    }

    private void RefreshCatalogView()
    {
        CatalogView?.Refresh();
        ToggleTagsVisibility();
    }

    public void OnFilterNameChanged()
    {
        RefreshCatalogView();
    }

    public void AddTagToFilter(DocumentTag tag)
    {
        // A tag already in the filter is ignored, and no refresh happens.
        if (!FilterTags.ContainsTag(tag))
        {
            FilterTags.Add(tag);
            RefreshCatalogView();
        }
    }

    public void RemoveTagFromFilter(DocumentTag tag)
    {
        // The view refreshes even if the tag was not in the filter.
        FilterTags.Remove(tag);
        RefreshCatalogView();
    }

    #region Tags

    private void SetAutoTagsToDocument(DocumentEntity document)
    {
        // Each document gets exactly one auto tag, taken from the description of its DocType.
        AddAutoTagToDocument(document, DocumentTag.CreateAuto(Belbeno.Oik.Tm.Utils.EnumExtensions.GetDescription(document.DocType)));
    }

    private void AddAutoTagToDocument(DocumentEntity document, DocumentTag tag)
    {
        document.Tags.Add(tag);
        AddTagToAllAutoIfNeeded(tag);
    }

    private void AddTagToAllAutoIfNeeded(DocumentTag tag)
    {
        // The first document of a type adds its tag; later ones call IncreasePopularity on the
        // stored tag instead. For three schemes, one tag is stored and IncreasePopularity is
        // called twice.
        if (AutoTags.ContainsTag(tag))
            AutoTags.ElementAtOrDefault(AutoTags.IndexOf(tag))?.IncreasePopularity();
        else
            AutoTags.Add(tag);
    }

    private void SortAutoTags()
    {
        // A copy is needed because AutoTags is cleared before being refilled from it.
        var sortedList = new System.Collections.Generic.List<DocumentTag>(AutoTags);
        AutoTags.Clear();
        // Most popular first when the user setting asks for popularity, otherwise alphabetical by
        // name.
        if (_infr.DataContext.GetUserSettings().DocumentsTagsOrder == AppBaseNs.DataPresentation.SettingsDocumentsTagsOrder.Popularity)
            AutoTags.AddRange(sortedList.OrderByDescending(t => t.Popularity));
        else
            AutoTags.AddRange(sortedList.OrderBy(t => t.Name));
    }

    private void ToggleTagsVisibility()
    {
        // Collection notifications are suspended during the loops; the Refresh calls below then
        // raise one reset per collection.
        CustomTags.IsNotifying = false;
        AutoTags.IsNotifying = false;

        if (!HasAnyFilter || CatalogView == null)
        {
            CustomTags.ForEach(t => t.IsVisible = true);
            AutoTags.ForEach(t => t.IsVisible = true);
        }
        else
        {
            // Only tags found on documents that currently pass the filter are offered. Tags
            // already in the filter are hidden, so they cannot be added twice.
            var currentTags = CatalogView.Cast<DocumentEntity>().SelectMany(i => i.Tags).Distinct().ToList();
            CustomTags.ForEach(t => t.IsVisible = currentTags.ContainsTag(t) && !FilterTags.ContainsTag(t));
            AutoTags.ForEach(t => t.IsVisible = currentTags.ContainsTag(t) && !FilterTags.ContainsTag(t));
        }

        CustomTags.IsNotifying = true;
        AutoTags.IsNotifying = true;

        CustomTags.Refresh();
        AutoTags.Refresh();

        // Raised here because tag add and remove also change HasAnyFilter, but only the FilterName
        // setter raises it elsewhere.
        NotifyOfPropertyChange(() => HasAnyFilter);
    }

    #endregion
}
