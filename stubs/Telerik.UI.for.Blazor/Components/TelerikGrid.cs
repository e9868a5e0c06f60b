// Stand-in for Telerik UI for Blazor: TelerikGrid<TItem> and GridColumn. The grid draws its data (Data, or what
// OnRead returns) as an HTML table with its visible columns (Field, Title, Width, Template), sorts by a header
// click, filters through a menu or a filter row (FilterMenuTemplate, check-box lists), groups by its group
// descriptors, pages, selects rows, and fires OnRowContextMenu, OnRowRender and OnStateChanged (StateChanged).
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace Telerik.Blazor.Components;

public interface IColumnHost
{
    void AddColumn(object column);
    void RemoveColumn(object column);
}

public class GridColumn : TelerikComponentBase, IDisposable
{
    [CascadingParameter] private IColumnHost Host { get; set; }

    [Parameter] public string Field { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public bool? Visible { get; set; }
    [Parameter] public bool Filterable { get; set; } = true;
    [Parameter] public FilterMenuType? FilterMenuType { get; set; }
    [Parameter] public ColumnTextAlign? TextAlign { get; set; }
    [Parameter] public RenderFragment<object> Template { get; set; }
    [Parameter] public RenderFragment<FilterMenuTemplateContext> FilterMenuTemplate { get; set; }
    [Parameter] public RenderFragment<GridGroupTemplateContext> GroupHeaderTemplate { get; set; }

    internal bool IsVisible => Visible ?? true;

    protected override void OnInitialized() => Host?.AddColumn(this);
    public void Dispose() => Host?.RemoveColumn(this);
    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}

public class TelerikGrid<TItem> : TelerikComponentBase, IColumnHost
{
    private readonly List<GridColumn> _columns = new();
    private readonly List<IFilterDescriptor> _filters = new();
    private readonly List<SortDescriptor> _sorts = new();
    private readonly List<GroupDescriptor> _groups = new();
    private readonly Dictionary<GridColumn, CompositeFilterDescriptor> _menus = new();
    private readonly Dictionary<GridColumn, string> _rowFilterText = new();
    private List<TItem> _selected = new();
    private GridColumn _openMenu;
    private int _page = 1;
    private List<TItem> _readData;
    private int _readTotal;
    private bool _readDone;

    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public RenderFragment GridColumns { get; set; }
    [Parameter] public bool Sortable { get; set; }
    [Parameter] public bool Pageable { get; set; }
    [Parameter] public int PageSize { get; set; } = 10;
    /// <summary>
    /// Groupable is not used: no group panel is drawn, so grouping comes only from GroupDescriptors
    /// set through SetStateAsync.
    /// </summary>
    [Parameter] public bool Groupable { get; set; }
    /// <summary>
    /// Resizable and Reorderable are taken but not used here, while the real grid then lets columns
    /// be dragged to a new width or position.
    /// </summary>
    [Parameter] public bool Resizable { get; set; }
    [Parameter] public bool Reorderable { get; set; }
    [Parameter] public string Size { get; set; }
    [Parameter] public decimal? RowHeight { get; set; }
    [Parameter] public GridFilterMode FilterMode { get; set; }
    [Parameter] public GridSelectionMode SelectionMode { get; set; }
    [Parameter] public IEnumerable<TItem> SelectedItems { get; set; }
    [Parameter] public EventCallback<IEnumerable<TItem>> SelectedItemsChanged { get; set; }
    [Parameter] public EventCallback<GridReadEventArgs> OnRead { get; set; }
    [Parameter] public EventCallback<GridRowClickEventArgs> OnRowContextMenu { get; set; }
    [Parameter] public Action<GridRowRenderEventArgs> OnRowRender { get; set; }
    [Parameter] public EventCallback<GridStateEventArgs<TItem>> OnStateChanged { get; set; }
    /// <summary>Told when OnStateChanged is (the name some callers use, with no arguments).</summary>
    [Parameter] public EventCallback StateChanged { get; set; }

    public void AddColumn(object column) { if (column is GridColumn c && !_columns.Contains(c)) _columns.Add(c); }
    public void RemoveColumn(object column) { if (column is GridColumn c) _columns.Remove(c); }

    protected override async Task OnParametersSetAsync()
    {
        if (SelectedItems != null) _selected = SelectedItems.ToList();
        if (OnRead.HasDelegate && !_readDone) await Read();
    }

    private DataSourceRequest Request() => new()
    {
        Page = _page,
        PageSize = Pageable ? PageSize : 0,
        Filters = _filters.ToList(),
        Sorts = _sorts.ToList(),
        Groups = _groups.ToList()
    };

    private async Task Read()
    {
        _readDone = true;
        var args = new GridReadEventArgs { Request = Request() };
        await OnRead.InvokeAsync(args);
        _readData = args.Data?.Cast<TItem>().ToList() ?? new List<TItem>();
        _readTotal = args.Total;
    }

    /// <summary>Asks OnRead for the data again (local data is taken anew at every render).</summary>
    public void Rebind()
    {
        if (OnRead.HasDelegate) _ = InvokeAsync(async () => { await Read(); StateHasChanged(); });
        else InvokeAsync(StateHasChanged);
    }

    /// <summary>The shown page (1-based); setting it shows that page.</summary>
    public int CurrentPage
    {
        get => _page;
        set
        {
            _page = Math.Max(1, value);
            Rebind();
        }
    }

    public GridState<TItem> GetState() => new()
    {
        FilterDescriptors = _filters.ToList(),
        SortDescriptors = _sorts.ToList(),
        GroupDescriptors = _groups.ToList(),
        Page = _page,
        SelectedItems = _selected.ToList()
    };

    public async Task SetStateAsync(GridState<TItem> state)
    {
        Apply(state ?? new GridState<TItem>());
        if (OnRead.HasDelegate) await Read();
        StateHasChanged();
    }

    private void Apply(GridState<TItem> state)
    {
        _filters.Clear(); _filters.AddRange(state.FilterDescriptors ?? []);
        _sorts.Clear(); _sorts.AddRange(state.SortDescriptors ?? []);
        _groups.Clear(); _groups.AddRange(state.GroupDescriptors ?? []);
        _page = state.Page ?? 1;
        if (state.SelectedItems != null) _selected = state.SelectedItems.ToList();
        _menus.Clear();
        _rowFilterText.Clear();
    }

    private async Task StateChangedByUser()
    {
        if (OnRead.HasDelegate) await Read();
        if (OnStateChanged.HasDelegate)
            await OnStateChanged.InvokeAsync(new GridStateEventArgs<TItem> { GridState = GetState() });
        await StateChanged.InvokeAsync();
    }

    private (List<TItem> Items, int Total) View()
    {
        if (OnRead.HasDelegate) return (_readData ?? new List<TItem>(), _readTotal);
        var r = (Data ?? Enumerable.Empty<TItem>()).ToDataSourceResult(Request());
        return (r.Data.Cast<TItem>().ToList(), r.Total);
    }

    private async Task ToggleSort(GridColumn c)
    {
        var cur = _sorts.FirstOrDefault(s => s.Member == c.Field);
        _sorts.Clear();
        if (cur == null) _sorts.Add(new SortDescriptor { Member = c.Field, SortDirection = ListSortDirection.Ascending });
        else if (cur.SortDirection == ListSortDirection.Ascending) _sorts.Add(new SortDescriptor { Member = c.Field, SortDirection = ListSortDirection.Descending });
        await StateChangedByUser();
    }

    private CompositeFilterDescriptor Menu(GridColumn c)
    {
        if (_menus.TryGetValue(c, out var m)) return m;
        var type = FilterUtil.MemberType(typeof(TItem), c.Field);
        var applied = _filters.OfType<CompositeFilterDescriptor>().FirstOrDefault(f => FilterUtil.MemberOf(f) == c.Field);
        m = new CompositeFilterDescriptor
        {
            LogicalOperator = c.FilterMenuType == Blazor.FilterMenuType.CheckBoxList ? FilterCompositionLogicalOperator.Or : applied?.LogicalOperator ?? FilterCompositionLogicalOperator.And
        };
        foreach (var f in applied?.FilterDescriptors ?? new FilterDescriptorCollection()) m.FilterDescriptors.Add(f);
        if (c.FilterMenuType != Blazor.FilterMenuType.CheckBoxList)
            while (m.FilterDescriptors.Count < 2)
                m.FilterDescriptors.Add(new FilterDescriptor
                {
                    Member = c.Field,
                    MemberType = type,
                    Operator = type == typeof(string) ? FilterOperator.Contains : FilterOperator.IsEqualTo
                });
        return _menus[c] = m;
    }

    private async Task ApplyFilter(GridColumn c, CompositeFilterDescriptor menu)
    {
        _filters.RemoveAll(f => FilterUtil.MemberOf(f) == c.Field);
        var active = menu.FilterDescriptors.Where(f => f is not FilterDescriptor fd || fd.IsActive).ToList();
        if (active.Count > 0)
        {
            var applied = new CompositeFilterDescriptor { LogicalOperator = menu.LogicalOperator };
            foreach (var f in active) applied.FilterDescriptors.Add(f);
            _filters.Add(applied);
        }
        _page = 1;
        _openMenu = null;
        await StateChangedByUser();
    }

    private async Task ClearFilter(GridColumn c)
    {
        _filters.RemoveAll(f => FilterUtil.MemberOf(f) == c.Field);
        _menus.Remove(c);
        _rowFilterText.Remove(c);
        _openMenu = null;
        await StateChangedByUser();
    }

    private async Task RowFilter(GridColumn c, string text)
    {
        _rowFilterText[c] = text;
        var type = FilterUtil.MemberType(typeof(TItem), c.Field);
        var menu = new CompositeFilterDescriptor();
        menu.FilterDescriptors.Add(new FilterDescriptor
        {
            Member = c.Field,
            MemberType = type,
            Operator = type == typeof(string) ? FilterOperator.Contains : FilterOperator.IsEqualTo,
            Value = FilterUtil.Parse(text, type)
        });
        await ApplyFilter(c, menu);
    }

    private async Task RowClicked(TItem item, MouseEventArgs e)
    {
        if (SelectionMode != GridSelectionMode.None)
        {
            // Ctrl or Cmd click toggles one row and any other click selects just that row; the
            // real grid also selects a range on Shift click, which this stub does not.
            if (SelectionMode == GridSelectionMode.Multiple && (e.CtrlKey || e.MetaKey))
            {
                if (!_selected.Remove(item)) _selected.Add(item);
            }
            else _selected = new List<TItem> { item };
            await SelectedItemsChanged.InvokeAsync(_selected.ToList());
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-grid" + (Size != null ? " k-grid-" + Size : "")));
        b.AddAttribute(3, "style", Style("overflow:auto;position:relative"));
        b.AddAttribute(4, "id", Id);
        b.OpenComponent<CascadingValue<IColumnHost>>(5);
        b.AddComponentParameter(6, "Value", this);
        b.AddComponentParameter(7, "IsFixed", true);
        b.AddComponentParameter(8, "ChildContent", GridColumns);
        b.CloseComponent();
        b.OpenComponent<DeferredContent>(12);
        b.AddComponentParameter(13, "ChildContent", (RenderFragment)RenderTable);
        b.CloseComponent();
        b.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder b)
    {
        var cols = _columns.Where(c => c.IsVisible).ToList();
        var (items, total) = View();

        b.OpenElement(0, "table");
        b.AddAttribute(1, "class", "k-grid-table");
        b.AddAttribute(2, "style", "width:100%;border-collapse:collapse");
        b.OpenElement(3, "thead");
        b.OpenElement(4, "tr");
        foreach (var c in cols)
        {
            b.OpenElement(5, "th");
            b.SetKey(c);
            b.AddAttribute(6, "class", "k-header");
            b.AddAttribute(7, "style", (c.Width != null ? "width:" + c.Width + ";" : "") + "position:relative;text-align:left");
            // Any column with a Field sorts when the grid is Sortable, as this GridColumn has no
            // Sortable parameter of its own like the real column does.
            var sortable = Sortable && c.Field != null;
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "k-column-title");
            if (sortable)
            {
                b.AddAttribute(10, "style", "cursor:pointer");
                b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSort(c)));
            }
            b.AddContent(13, c.Title ?? c.Field);
            var sort = _sorts.FirstOrDefault(s => s.Member == c.Field);
            if (sort != null) b.AddContent(14, sort.SortDirection == ListSortDirection.Ascending ? " \u25B2" : " \u25BC");
            b.CloseElement();
            if (FilterMode == GridFilterMode.FilterMenu && c.Filterable && c.Field != null)
                RenderFilterMenu(b, c);
            b.CloseElement();
        }
        b.CloseElement();
        if (FilterMode == GridFilterMode.FilterRow)
        {
            b.OpenElement(20, "tr");
            b.AddAttribute(21, "class", "k-filter-row");
            foreach (var c in cols)
            {
                b.OpenElement(22, "td");
                b.SetKey(c);
                if (c.Filterable && c.Field != null)
                {
                    // A plain text box stands for every type here, filtering strings by Contains
                    // and other types by IsEqualTo, whereas the real filter row shows an editor
                    // for each type with an operator list.
                    b.OpenElement(23, "input");
                    b.AddAttribute(24, "class", "k-input k-textbox");
                    b.AddAttribute(25, "value", _rowFilterText.GetValueOrDefault(c));
                    b.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => RowFilter(c, e.Value as string)));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(30, "tbody");
        object lastGroup = null;
        var first = true;
        // Only the first group descriptor is drawn, as a header row whenever the value differs
        // from the previous item's; the real grid nests each group level and lets groups collapse.
        var group = _groups.FirstOrDefault();
        foreach (var item in items)
        {
            if (group != null)
            {
                var g = MemberAccess.Get(item, group.Member);
                if (first || !Equals(g, lastGroup))
                {
                    var col = _columns.FirstOrDefault(c => c.Field == group.Member);
                    b.OpenElement(31, "tr");
                    b.AddAttribute(32, "class", "k-grouping-row");
                    b.OpenElement(33, "td");
                    b.AddAttribute(34, "colspan", Math.Max(1, cols.Count));
                    if (col?.GroupHeaderTemplate != null)
                        b.AddContent(35, col.GroupHeaderTemplate(new GridGroupTemplateContext { Value = g }));
                    else b.AddContent(36, (col?.Title ?? group.Member) + ": " + FilterUtil.Format(g));
                    b.CloseElement();
                    b.CloseElement();
                    lastGroup = g;
                    first = false;
                }
            }
            var rowArgs = new GridRowRenderEventArgs { Item = item };
            OnRowRender?.Invoke(rowArgs);
            var selected = _selected.Contains(item);
            b.OpenElement(40, "tr");
            b.SetKey(item);
            b.AddAttribute(41, "class", "k-master-row" + (selected ? " k-selected" : "") + (rowArgs.Class != null ? " " + rowArgs.Class : ""));
            if (RowHeight.HasValue) b.AddAttribute(42, "style", $"height:{RowHeight}px");
            b.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => RowClicked(item, e)));
            if (OnRowContextMenu.HasDelegate)
            {
                // Only Item is filled here; the real event args also carry the browser's mouse
                // event.
                b.AddAttribute(44, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this,
                    e => OnRowContextMenu.InvokeAsync(new GridRowClickEventArgs { Item = item })));
                b.AddEventPreventDefaultAttribute(45, "oncontextmenu", true);
            }
            foreach (var c in cols)
            {
                b.OpenElement(46, "td");
                if (c.TextAlign.HasValue) b.AddAttribute(47, "style", "text-align:" + c.TextAlign.Value.ToString().ToLowerInvariant());
                if (c.Class != null) b.AddAttribute(48, "class", c.Class);
                if (c.Template != null) b.AddContent(49, c.Template(item));
                else if (!string.IsNullOrEmpty(c.Field)) b.AddContent(50, FilterUtil.Format(MemberAccess.Get(item, c.Field)));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        // The pager here has only previous and next buttons and a "page / pages (total)" text,
        // where the real pager shows numbered page buttons.
        if (Pageable && PageSize > 0)
        {
            var pages = Math.Max(1, (total + PageSize - 1) / PageSize);
            b.OpenElement(60, "div");
            b.AddAttribute(61, "class", "k-pager");
            b.OpenElement(62, "button");
            b.AddAttribute(63, "class", "k-button k-pager-nav");
            b.AddAttribute(64, "disabled", _page <= 1);
            b.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(_page - 1)));
            b.AddContent(66, "\u2039");
            b.CloseElement();
            b.OpenElement(67, "span");
            b.AddAttribute(68, "class", "k-pager-info");
            b.AddContent(69, $" {_page} / {pages} ({total}) ");
            b.CloseElement();
            b.OpenElement(70, "button");
            b.AddAttribute(71, "class", "k-button k-pager-nav");
            b.AddAttribute(72, "disabled", _page >= pages);
            b.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(_page + 1)));
            b.AddContent(74, "\u203A");
            b.CloseElement();
            b.CloseElement();
        }
    }

    private async Task GoTo(int page)
    {
        _page = Math.Max(1, page);
        await StateChangedByUser();
    }

    private void RenderFilterMenu(RenderTreeBuilder b, GridColumn c)
    {
        var active = _filters.Any(f => FilterUtil.MemberOf(f) == c.Field);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "k-grid-filter-menu" + (active ? " k-active" : ""));
        b.AddAttribute(3, "title", Msg("Grid_Filter", "Filter"));
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _openMenu = _openMenu == c ? null : c));
        b.AddContent(5, active ? "\u25C9" : "\u25BF");
        b.CloseElement();
        if (_openMenu != c) return;

        var menu = Menu(c);
        b.OpenElement(6, "div");
        b.AddAttribute(7, "class", "k-filter-menu k-popup");
        b.AddAttribute(8, "style", "position:absolute;z-index:50;top:100%;left:0;min-width:12rem;padding:.5rem;background:var(--popup-bg, #fff);border:1px solid #ccc");
        if (c.FilterMenuTemplate != null)
        {
            b.AddContent(9, c.FilterMenuTemplate(new FilterMenuTemplateContext { FilterDescriptor = menu }));
        }
        else if (c.FilterMenuType == Blazor.FilterMenuType.CheckBoxList)
        {
            var values = (Data ?? _readData ?? Enumerable.Empty<TItem>()).Select(i => MemberAccess.Get(i, c.Field)).Distinct().ToList();
            foreach (var v in values)
            {
                var isChecked = menu.FilterDescriptors.OfType<FilterDescriptor>().Any(f => Equals(f.Value, v));
                b.OpenElement(10, "label");
                b.AddAttribute(11, "style", "display:block");
                b.OpenElement(12, "input");
                b.AddAttribute(13, "type", "checkbox");
                b.AddAttribute(14, "checked", isChecked);
                b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    var existing = menu.FilterDescriptors.OfType<FilterDescriptor>().FirstOrDefault(f => Equals(f.Value, v));
                    if (existing != null) menu.FilterDescriptors.Remove(existing);
                    else menu.FilterDescriptors.Add(new FilterDescriptor(c.Field, FilterOperator.IsEqualTo, v) { MemberType = v?.GetType() });
                }));
                b.CloseElement();
                b.AddContent(16, " " + FilterUtil.Format(v));
                b.CloseElement();
            }
        }
        else
        {
            // The default menu edits only the value of the first descriptor in a text box, with no
            // operator or logical operator choice, which the real filter menu offers for two
            // conditions.
            var fd = menu.FilterDescriptors.OfType<FilterDescriptor>().First();
            b.OpenElement(20, "input");
            b.AddAttribute(21, "class", "k-input k-textbox");
            b.AddAttribute(22, "value", FilterUtil.Format(fd.Value));
            b.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => fd.Value = FilterUtil.Parse(e.Value as string, fd.MemberType ?? typeof(string))));
            b.CloseElement();
        }
        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "k-actions");
        b.OpenElement(32, "button");
        b.AddAttribute(33, "type", "button");
        b.AddAttribute(34, "class", "k-button k-button-solid-primary");
        b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyFilter(c, menu)));
        b.AddContent(36, Msg("Grid_Filter", "Filter"));
        b.CloseElement();
        b.OpenElement(37, "button");
        b.AddAttribute(38, "type", "button");
        b.AddAttribute(39, "class", "k-button");
        b.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearFilter(c)));
        b.AddContent(41, Msg("Grid_Clear", "Clear"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }
}
