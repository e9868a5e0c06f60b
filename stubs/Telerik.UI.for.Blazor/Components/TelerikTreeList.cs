// Stand-in for Telerik UI for Blazor: TelerikTreeList<TItem> and its columns. The tree list draws its hierarchy
// (children through ItemsField) as table rows, expands and collapses them, filters by the search filter of its
// state, selects, and fires OnRowClick, OnRowDoubleClick and OnStateInit; its state (expanded items, search
// filter) is read and set through GetState/SetStateAsync.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

public class TreeListRowClickEventArgs : EventArgs
{
    public object Item { get; set; }
    public bool ShouldRender { get; set; }
}

public class TreeListState<TItem>
{
    public ICollection<TItem> ExpandedItems { get; set; } = new List<TItem>();
    public IFilterDescriptor SearchFilter { get; set; }
}

public class TreeListStateEventArgs<TItem> : EventArgs
{
    public TreeListState<TItem> TreeListState { get; set; }
}

public class TreeListColumn : TelerikComponentBase, IDisposable
{
    [CascadingParameter] private IColumnHost Host { get; set; }

    [Parameter] public string Field { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public bool Expandable { get; set; }
    [Parameter] public bool Editable { get; set; } = true;
    [Parameter] public RenderFragment<object> Template { get; set; }

    protected override void OnInitialized() => Host?.AddColumn(this);
    public void Dispose() => Host?.RemoveColumn(this);
    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}

public class TelerikTreeList<TItem> : TelerikComponentBase, IColumnHost
{
    private readonly List<TreeListColumn> _columns = new();
    private List<TItem> _expanded = new();
    private List<TItem> _selected = new();
    private IFilterDescriptor _searchFilter;
    private int _page = 1;

    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public RenderFragment TreeListColumns { get; set; }
    /// <summary>
    /// Children come only from the ItemsField collection of each item here. The Telerik tree list
    /// can also build its tree from flat data through IdField and ParentIdField, which this stub
    /// does not support.
    /// </summary>
    [Parameter] public string ItemsField { get; set; } = "Items";
    /// <summary>The same as ItemsField (the name some callers use).</summary>
    [Parameter] public string ChildrenField { get => ItemsField; set => ItemsField = value; }
    [Parameter] public bool Pageable { get; set; }

    /// <summary>
    /// The page size is fixed at ten rows here. The Telerik tree list takes it as a PageSize
    /// parameter and exposes the current page through Page and PageChanged.
    /// </summary>
    private const int PageSize = 10;
    [Parameter] public TreeListSelectionMode SelectionMode { get; set; }
    [Parameter] public IEnumerable<TItem> SelectedItems { get; set; }
    [Parameter] public EventCallback<IEnumerable<TItem>> SelectedItemsChanged { get; set; }
    [Parameter] public EventCallback<TreeListRowClickEventArgs> OnRowClick { get; set; }
    [Parameter] public EventCallback<TreeListRowClickEventArgs> OnRowDoubleClick { get; set; }
    [Parameter] public EventCallback<TreeListStateEventArgs<TItem>> OnStateInit { get; set; }

    public void AddColumn(object column) { if (column is TreeListColumn c && !_columns.Contains(c)) _columns.Add(c); }
    public void RemoveColumn(object column) { if (column is TreeListColumn c) _columns.Remove(c); }

    protected override async Task OnInitializedAsync()
    {
        if (OnStateInit.HasDelegate)
        {
            var args = new TreeListStateEventArgs<TItem> { TreeListState = GetState() };
            await OnStateInit.InvokeAsync(args);
            Apply(args.TreeListState);
        }
    }

    protected override void OnParametersSet()
    {
        if (SelectedItems != null) _selected = SelectedItems.ToList();
    }

    public TreeListState<TItem> GetState() => new()
    {
        ExpandedItems = _expanded.ToList(),
        SearchFilter = _searchFilter
    };

    public Task SetStateAsync(TreeListState<TItem> state)
    {
        Apply(state ?? new TreeListState<TItem>());
        StateHasChanged();
        return Task.CompletedTask;
    }

    private void Apply(TreeListState<TItem> state)
    {
        _expanded = state.ExpandedItems?.ToList() ?? new List<TItem>();
        _searchFilter = state.SearchFilter;
        _page = 1;
    }

    public void Rebind() => InvokeAsync(StateHasChanged);

    private IEnumerable<TItem> Children(TItem item) =>
        MemberAccess.Get(item, ItemsField) is IEnumerable e ? e.OfType<TItem>() : [];

    private bool Matches(TItem item, int depth = 0) =>
        _searchFilter == null || _searchFilter.Matches(item) || (depth < 64 && Children(item).Any(ch => Matches(ch, depth + 1)));

    private void Collect(IEnumerable<TItem> items, int level, List<(TItem Item, int Level, bool HasChildren, bool Expanded)> rows)
    {
        foreach (var item in items)
        {
            if (!Matches(item)) continue;
            var children = Children(item).ToList();
            var expanded = _expanded.Contains(item) || (_searchFilter != null && children.Any(ch => Matches(ch)));
            rows.Add((item, level, children.Count > 0, expanded));
            if (expanded && level < 64) Collect(children, level + 1, rows);
        }
    }

    /// <summary>
    /// Only flips the item in the expanded list. Unlike the Telerik tree list, no OnExpand or
    /// OnCollapse event fires.
    /// </summary>
    private async Task Toggle(TItem item)
    {
        if (!_expanded.Remove(item)) _expanded.Add(item);
        await Task.CompletedTask;
    }

    private async Task RowClicked(TItem item, MouseEventArgs e)
    {
        if (SelectionMode != TreeListSelectionMode.None)
        {
            if (SelectionMode == TreeListSelectionMode.Multiple && (e.CtrlKey || e.MetaKey))
            {
                if (!_selected.Remove(item)) _selected.Add(item);
            }
            else _selected = new List<TItem> { item };
            await SelectedItemsChanged.InvokeAsync(_selected.ToList());
        }
        await OnRowClick.InvokeAsync(new TreeListRowClickEventArgs { Item = item });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-treelist k-grid"));
        b.AddAttribute(3, "style", Style("overflow:auto"));
        b.AddAttribute(4, "id", Id);
        b.OpenComponent<CascadingValue<IColumnHost>>(5);
        b.AddComponentParameter(6, "Value", this);
        b.AddComponentParameter(7, "IsFixed", true);
        b.AddComponentParameter(8, "ChildContent", TreeListColumns);
        b.CloseComponent();
        b.OpenComponent<DeferredContent>(15);
        b.AddComponentParameter(16, "ChildContent", (RenderFragment)RenderTable);
        b.CloseComponent();
        b.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder b)
    {
        var cols = _columns.ToList();
        var rows = new List<(TItem Item, int Level, bool HasChildren, bool Expanded)>();
        Collect(Data ?? [], 0, rows);
        var total = rows.Count;
        if (Pageable) rows = rows.Skip((_page - 1) * PageSize).Take(PageSize).ToList();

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
            b.AddAttribute(7, "style", (c.Width != null ? "width:" + c.Width + ";" : "") + "text-align:left");
            b.AddContent(8, c.Title ?? c.Field);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(10, "tbody");
        foreach (var row in rows)
        {
            var item = row.Item;
            b.OpenElement(11, "tr");
            b.SetKey(item);
            b.AddAttribute(12, "class", "k-master-row" + (_selected.Contains(item) ? " k-selected" : ""));
            b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => RowClicked(item, e)));
            b.AddAttribute(14, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                e => OnRowDoubleClick.InvokeAsync(new TreeListRowClickEventArgs { Item = item })));
            foreach (var c in cols)
            {
                b.OpenElement(15, "td");
                if (c.Class != null) b.AddAttribute(16, "class", c.Class);
                if (c.Expandable)
                {
                    b.OpenElement(17, "span");
                    b.AddAttribute(18, "style", $"display:inline-block;width:{row.Level * 1.25}rem");
                    b.CloseElement();
                    b.OpenElement(19, "span");
                    b.AddAttribute(20, "class", "k-treelist-toggle k-icon");
                    b.AddAttribute(21, "style", "display:inline-block;width:1.25rem;cursor:pointer");
                    if (row.HasChildren)
                    {
                        b.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(item)));
                        b.AddEventStopPropagationAttribute(23, "onclick", true);
                        b.AddContent(24, row.Expanded ? "\u25BE" : "\u25B8");
                    }
                    b.CloseElement();
                }
                if (c.Template != null) b.AddContent(25, c.Template(item));
                else b.AddContent(26, FilterUtil.Format(MemberAccess.Get(item, c.Field)));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        if (Pageable)
        {
            // This pager has only previous and next buttons and a page count. It lacks the
            // numbered page buttons of the Telerik pager.
            var pages = Math.Max(1, (total + PageSize - 1) / PageSize);
            b.OpenElement(30, "div");
            b.AddAttribute(31, "class", "k-pager");
            b.OpenElement(32, "button");
            b.AddAttribute(33, "class", "k-button k-pager-nav");
            b.AddAttribute(34, "disabled", _page <= 1);
            b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _page = Math.Max(1, _page - 1)));
            b.AddContent(36, "\u2039");
            b.CloseElement();
            b.AddContent(37, $" {_page} / {pages} ");
            b.OpenElement(38, "button");
            b.AddAttribute(39, "class", "k-button k-pager-nav");
            b.AddAttribute(40, "disabled", _page >= pages);
            b.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _page = Math.Min(pages, _page + 1)));
            b.AddContent(42, "\u203A");
            b.CloseElement();
            b.CloseElement();
        }
    }
}
