/*
 * Shows the document catalog as a Telerik grid, with a sidebar for searching by name and filtering
 * by tags. On init it fetches the catalog, keeps only the allowed document types, and either
 * restores the filter saved in Infrastructure or shows every kept document. Typing in the search
 * box is debounced by 300 ms, while tag clicks filter at once. Each filter pass rebuilds the
 * sidebar's tag lists from the filtered set. After a render, it measures the grid's row height
 * through JS interop and sizes the page to fit the visible height, redoing this on window resize.
 * Dispose saves the filter back to Infrastructure.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Documents;

[Authorize]
[Route("/documents")]
public class DocumentCatalogPage : OikPage, IDisposable
{
  /// <summary>
  /// Two tags match when they have the same Type and their names are equal ignoring case; a null on
  /// either side never matches. UpdateSideTags uses this to hide tags that are already in the
  /// filter.
  /// </summary>
  private static readonly IEqualityComparer<DocumentTag> FilterTagComparer = EqualityComparer<DocumentTag>.Create(
    (x, y) => x != null && y != null
      && x.Type == y.Type
      && StringExtensions.EqualsIgnoreCase(x.Name, y.Name),
    tag => HashCode.Combine((int)tag.Type, StringComparer.OrdinalIgnoreCase.GetHashCode(tag.Name)));
  /// <summary>
  /// Quiet time after the last keystroke before the name filter runs.
  /// </summary>
  private const int FilterDebounceMs = 300;
  private const string GridId = "documents-grid";

  private string _filterName = string.Empty;
  /// <summary>
  /// The side lists are cleared and refilled by UpdateSideTags; _filterTags holds the active tags,
  /// and a document must carry every one of them to pass.
  /// </summary>
  private readonly List<DocumentTag> _sideCustomTags = [];
  private readonly List<DocumentTag> _sideAutoTags = [];
  private readonly List<DocumentTag> _filterTags = [];

  /// <summary>
  /// Stays null until the catalog loads, and the page shows only a busy indicator while it is null.
  /// </summary>
  private List<DocumentEntity>? _allDocuments;
  private List<DocumentEntity>? _filteredDocuments;
  private CancellationTokenSource? _filterDebounceCts;
  private int _rowHeight;
  /// <summary>
  /// Used until a row height has been measured.
  /// </summary>
  private int _pageSize = 20;
  private bool _rowHeightMeasured;
  private bool _isDisposed;

  [Inject]
  private IOikHttpApi Api { get; set; } = null!;

  [Inject]
  private IInfrastructure Infrastructure { get; set; } = null!;

  [Inject]
  private INavService NavService { get; set; } = null!;

  [Inject]
  private IEventBus EventBus { get; set; } = null!;

  [Inject]
  private IJsInterop JsInterop { get; set; } = null!;

  /// <summary>
  /// Assigning through this setter also rebuilds the side tags. ApplyFilter writes the backing
  /// field and calls UpdateSideTags itself.
  /// </summary>
  private List<DocumentEntity>? FilteredDocuments
  {
    get => _filteredDocuments;
    set
    {
      _filteredDocuments = value;
      UpdateSideTags();
    }
  }

  /// <summary>
  /// Unchanged values are ignored, so a re-render that pushes back the same text does not restart
  /// the debounce.
  /// </summary>
  private string FilterName
  {
    get => _filterName;
    set
    {
      if (_filterName == value)
      {
        return;
      }

      _filterName = value;
      ScheduleFilterAfterDebounce();
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    if (_allDocuments == null)
    {
      builder.OpenComponent<BusyIndicator>(0);
      builder.CloseComponent();
      return;
    }

    builder.OpenComponent<SurfaceContainer>(1);
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
    {
      container.OpenComponent<SurfaceSidebar>(3);
      container.AddAttribute(4, "ChildContent", (RenderFragment)BuildSidebar);
      container.CloseComponent();

      container.OpenComponent<SurfaceCard>(5);
      container.AddAttribute(6, "ChildContent", (RenderFragment)BuildGrid);
      container.CloseComponent();
    }));
    builder.CloseComponent();
  }

  /// <summary>
  /// Builds the search box, then the active filter tags (a click removes one), then the available
  /// auto tags followed by custom tags (a click adds one).
  /// </summary>
  private void BuildSidebar(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "relative");
    builder.OpenComponent<Input>(2);
    builder.AddAttribute(3, "placeholder", L.DocumentCatalog_SearchByName);
    builder.AddAttribute(4, "class", "peer w-64 pl-6");
    builder.AddAttribute(5, "value", FilterName);
    // Each keystroke goes through the FilterName setter, so filtering waits for the debounce.
    builder.AddAttribute(6, "valueChanged", EventCallback.Factory.Create<string>(this, value => FilterName = value));
    builder.CloseComponent();
    builder.OpenComponent<IconBelbeno>(7);
    builder.AddAttribute(8, "Glyph", BelbenoGlyph.Search);
    builder.AddAttribute(9, "class", "absolute left-0 top-1 pointer-events-none text-gray-400 peer-focus:text-button-color");
    builder.CloseComponent();
    builder.CloseElement();

    if (_filterTags.Count > 0)
    {
      builder.OpenElement(10, "div");
      builder.AddAttribute(11, "class", "mt-4 mb-8 flex flex-col items-start space-y-2");
      foreach (var tag in _filterTags)
      {
        builder.OpenComponent<DocumentCatalogTag>(12);
        builder.AddAttribute(13, "Tag", tag);
        builder.AddAttribute(14, "IsInFilter", true);
        builder.AddAttribute(15, "OnClick", EventCallback.Factory.Create<DocumentTag>(this, RemoveTagFromFilter));
        builder.CloseComponent();
      }
      builder.CloseElement();
    }

    if (_sideAutoTags.Count > 0 || _sideCustomTags.Count > 0)
    {
      builder.OpenElement(16, "div");
      builder.AddAttribute(17, "class", "mt-4 flex flex-col items-start space-y-2");
      foreach (var tag in _sideAutoTags)
      {
        builder.OpenComponent<DocumentCatalogTag>(18);
        builder.AddAttribute(19, "Tag", tag);
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<DocumentTag>(this, AddTagToFilter));
        builder.CloseComponent();
      }
      foreach (var tag in _sideCustomTags)
      {
        builder.OpenComponent<DocumentCatalogTag>(21);
        builder.AddAttribute(22, "Tag", tag);
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<DocumentTag>(this, AddTagToFilter));
        builder.CloseComponent();
      }
      builder.CloseElement();
    }
  }

  private void BuildGrid(RenderTreeBuilder builder)
  {
    builder.OpenComponent<TelerikGrid<DocumentEntity>>(0);
    builder.AddAttribute(1, "Data", FilteredDocuments);
    builder.AddAttribute(2, "Pageable", true);
    builder.AddAttribute(3, "Sortable", true);
    builder.AddAttribute(4, "Resizable", true);
    builder.AddAttribute(5, "PageSize", _pageSize);
    builder.AddAttribute(6, "Size", "sm");
    builder.AddAttribute(7, "Height", "100%");
    builder.AddAttribute(8, "Class", "grid-no-scroll");
    builder.AddAttribute(9, "Id", GridId);
    builder.AddAttribute(10, "GridColumns", (RenderFragment)BuildGridColumns);
    builder.CloseComponent();
  }

  private void BuildGridColumns(RenderTreeBuilder builder)
  {
    builder.OpenComponent<GridColumn>(0);
    builder.AddAttribute(1, "Field", "DocType");
    builder.AddAttribute(2, "Title", "");
    builder.AddAttribute(3, "Width", "50px");
    builder.AddAttribute(4, "Template", (RenderFragment<object>)(context => cell =>
    {
      cell.OpenComponent<DocumentCatalogIcon>(0);
      cell.AddAttribute(1, "Document", context as DocumentEntity);
      cell.CloseComponent();
    }));
    builder.CloseComponent();

    builder.OpenComponent<GridColumn>(5);
    builder.AddAttribute(6, "Field", "Name");
    builder.AddAttribute(7, "Title", L.DocumentCatalog__Grid_Name);
    builder.AddAttribute(8, "Width", "350px");
    builder.AddAttribute(9, "Template", (RenderFragment<object>)(context => cell =>
    {
      cell.OpenComponent<DocumentCatalogName>(0);
      cell.AddAttribute(1, "Document", context as DocumentEntity);
      cell.CloseComponent();
    }));
    builder.CloseComponent();

    builder.OpenComponent<GridColumn>(10);
    builder.AddAttribute(11, "Width", "300px");
    builder.AddAttribute(12, "Title", L.DocumentCatalog__Grid_Tags);
    builder.AddAttribute(13, "Template", (RenderFragment<object>)(context => cell =>
    {
      var document = context as DocumentEntity;
      cell.OpenElement(0, "div");
      cell.AddAttribute(1, "class", "space-x-4");
      // Only non-auto tags are shown in the row, and clicking one adds it to the filter.
      foreach (var tag in document!.Tags.Where(tag => !tag.IsAuto))
      {
        cell.OpenComponent<DocumentCatalogTag>(2);
        cell.AddAttribute(3, "Tag", tag);
        cell.AddAttribute(4, "OnClick", EventCallback.Factory.Create<DocumentTag>(this, AddTagToFilter));
        cell.CloseComponent();
      }
      cell.CloseElement();
    }));
    builder.CloseComponent();

    builder.OpenComponent<GridColumn>(14);
    builder.AddAttribute(15, "Width", "80px");
    builder.AddAttribute(16, "Template", (RenderFragment<object>)(context => cell =>
    {
      var document = context as DocumentEntity;
      cell.OpenElement(0, "div");
      cell.AddAttribute(1, "class", "flex");
      cell.OpenComponent<ButtonFlatIconBelbeno>(2);
      cell.AddAttribute(3, "Glyph", BelbenoGlyph.OpenInNewTab);
      cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDocumentInNewTab(document!)));
      cell.AddAttribute(5, "title", L.Button_Open + " " + L.Common_InNewTab);
      cell.CloseComponent();
      cell.OpenComponent<ButtonFlatIconBelbeno>(6);
      cell.AddAttribute(7, "Glyph", BelbenoGlyph.OpenWindows);
      cell.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDocumentInOverview(document!)));
      cell.AddAttribute(9, "title", L.Button_Open + " " + L.Common_InOverview);
      cell.CloseComponent();
      cell.CloseElement();
    }));
    builder.CloseComponent();

    builder.OpenComponent<GridColumn>(17);
    builder.CloseComponent();
  }

  protected override async Task OnInitializedAsync()
  {
    SetTitleAndIcon(L.Nav_DocumentCatalog, PageIcon.DocumentCatalog);
    var allowedDocumentTypes = new List<DocumentType>
    {
      DocumentType.Scheme,
      DocumentType.CimScheme,
      DocumentType.Svg,
      DocumentType.Report,
      DocumentType.Pdf,
    };

    // Excel dashboards are listed only while this feature is enabled.
    if (Feature.ExcelDashboard.IsEnabled)
    {
      allowedDocumentTypes.Add(DocumentType.ExcelDashboard);
    }

    // The subscription is made before the try, so the unsubscribe in Dispose still matches it if
    // the fetch fails.
    EventBus.Subscribe<WindowResizedEvent>(OnWindowResizedEvent);
    try
    {
      var allDocuments  = await Api.GetDocumentCatalog();
      // Documents of other types are dropped here, so they never appear in the grid and never add
      // tags to the sidebar.
      _allDocuments = allDocuments.Where(d => allowedDocumentTypes.Contains(d.DocType)).ToList();

      if (Infrastructure.DocumentCatalogContext != null)
      {
        // Sets the backing field rather than FilterName, so restoring the filter does not schedule
        // a debounced pass; ApplyFilter runs right away instead.
        _filterName = Infrastructure.DocumentCatalogContext.FilterName;
        _filterTags.AddRange(Infrastructure.DocumentCatalogContext.FilterTags);
        // This will call UpdateSideTags().
        ApplyFilter();
      }
      else
      {
        // A copy goes through the setter so the side tags get built.
        FilteredDocuments = [.. _allDocuments];
      }
    }
    catch (Exception)
    {
      // If the fetch throws, _allDocuments stays null and the busy indicator remains.
      ShowToastError(L.DocumentCatalog_LoadError);
    }
  }

  /// <summary>
  /// Runs after each render until a measurement succeeds. It skips while loading, because the grid
  /// is not rendered until the documents are there.
  /// </summary>
  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    if (_rowHeightMeasured || _allDocuments == null)
    {
      return;
    }

    var height = Convert.ToInt32(await JsInterop.GetGridRowAvgHeight(GridId));
    // A non-positive height is not stored, so the next render tries again.
    if (height <= 0)
    {
      return;
    }

    _rowHeight = height;
    _rowHeightMeasured = true;
    if (UpdatePageSize())
    {
      StateHasChanged();
    }
  }

  /// <summary>
  /// Returns true only when the page size changed, so callers re-render only then. The size is the
  /// visible grid height divided by the row height, never less than 1; for example, a row taller
  /// than the visible height would give 0 and is raised to 1.
  /// </summary>
  private bool UpdatePageSize()
  {
    if (_rowHeight <= 0)
    {
      return false;
    }
    var size = Convert.ToInt32(Infrastructure.GridVisibleHeight / _rowHeight);
    if (size < 1)
    {
      size = 1;
    }
    if (_pageSize == size)
    {
      return false;
    }
    _pageSize = size;
    return true;
  }

  private void OnWindowResizedEvent(WindowResizedEvent e)
  {
    // Resizes are ignored until a row height has been measured.
    if (_rowHeightMeasured && UpdatePageSize())
    {
      StateHasChanged();
    }
  }

  private async void OpenDocumentInNewTab(DocumentEntity document)
  {
    await NavService.OpenDocumentInNewTab(document.Id);
  }

  private async void OpenDocumentInOverview(DocumentEntity document)
  {
    await NavService.OpenDocumentInOverview(document.Id);
  }

  /// <summary>
  /// A document passes when its name contains _filterName ignoring case (an empty name matches all)
  /// and its Tags contain every filter tag by DocumentTag's own equality. For example, with the
  /// name "plan" and tag A, "Site Plan" tagged A and B passes. With _allDocuments null, the result
  /// is null.
  /// </summary>
  private void ApplyFilter()
  {
    _filteredDocuments = _allDocuments?.Where(
        doc => (string.IsNullOrEmpty(_filterName) || doc.Name.ContainsIgnoreCase(_filterName))
          && _filterTags.All(tag => doc.Tags.Contains(tag)))
      .ToList();
    UpdateSideTags();
  }

  private void ScheduleFilterAfterDebounce()
  {
    // Cancels the pending run, so only the last keystroke within 300 ms leads to filtering.
    _filterDebounceCts?.Cancel();
    var cts = _filterDebounceCts = new CancellationTokenSource();
    // Explicitly do not await this
    _ = ApplyFilterAfterDebounce(cts);
  }

  private async Task ApplyFilterAfterDebounce(CancellationTokenSource cts)
  {
    try
    {
      await Task.Delay(FilterDebounceMs, cts.Token);
    }
    catch (TaskCanceledException)
    {
      return;
    }

    // A differing source means a newer keystroke replaced this run. The disposal flag stops it
    // from touching a page that was torn down after the delay finished.
    if (_isDisposed || cts != _filterDebounceCts)
    {
      return;
    }

    ApplyFilter();
    StateHasChanged();
  }

  private void AddTagToFilter(DocumentTag tag)
  {
    // Checked with DocumentTag's own equality, not FilterTagComparer.
    if (_filterTags.Contains(tag))
    {
      return;
    }
    _filterTags.Add(tag);
    ApplyFilter();
  }

  private void RemoveTagFromFilter(DocumentTag tag)
  {
    _filterTags.Remove(tag);
    ApplyFilter();
  }

  /// <summary>
  /// Collects the tags of the filtered documents, keeps the first tag for each exact name
  /// (case-sensitive), drops those that match an active filter tag under FilterTagComparer, and
  /// splits the rest by IsAuto and IsCustom. A tag with neither flag is shown in neither list.
  /// </summary>
  private void UpdateSideTags()
  {
    var filterTags = _filterTags.ToHashSet(FilterTagComparer);
    var allTags = FilteredDocuments
      ?.SelectMany(d => d.Tags)
      .DistinctBy(t => t.Name)
      .Where(t => !filterTags.Contains(t))
      .ToList();

    _sideAutoTags.Clear();
    _sideCustomTags.Clear();
    if (allTags == null)
    {
      return;
    }
    _sideAutoTags.AddRange(allTags.Where(tag => tag.IsAuto));
    _sideCustomTags.AddRange(allTags.Where(tag => tag.IsCustom));
  }

  /// <summary>
  /// An empty name or tag list is left at the new context's default.
  /// </summary>
  private void SaveContext()
  {
    var context = new DocumentCatalogContext();
    if (!String.IsNullOrEmpty(FilterName))
    {
      context.FilterName = FilterName;
    }
    if (_filterTags.Count > 0)
    {
      context.FilterTags.AddRange(_filterTags);
    }
    Infrastructure.DocumentCatalogContext = context;
  }

  /// <summary>
  /// The flag is set before cancelling, so a debounced run already past its delay exits without
  /// filtering. The filter state is saved last, after the teardown.
  /// </summary>
  public void Dispose()
  {
    _isDisposed = true;
    _filterDebounceCts?.Cancel();
    _filterDebounceCts?.Dispose();
    _filterDebounceCts = null;
    EventBus.Unsubscribe<WindowResizedEvent>(OnWindowResizedEvent);
    SaveContext();
  }
}
