// Stand-in for Telerik UI for Blazor: splitter, tab strip, dialog, drawer, context menu and list view as plain
// HTML. The splitter lays out its panes (sizes, collapse, state), the tab strip shows its tab headers and the
// active tab, the dialog renders while visible, the drawer lists its items and navigates, the context menu
// opens at a point and fires OnClick with the chosen item, the list view renders its template per item.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

/// <summary>
/// Renders the layout components as plain flex HTML. Panes and tabs register with their parent
/// through a cascading value, and the splitter's resize buttons and the tab headers are rendered
/// through DeferredContent. Unlike Telerik, the splitter has no draggable bars and its resize event
/// arguments carry no pane index or new size.
/// </summary>
public class SplitterResizeEventArgs : EventArgs { }

public class SplitterPaneState
{
    public string Size { get; set; }
    public bool Collapsed { get; set; }
}

public class SplitterState
{
    public List<SplitterPaneState> Panes { get; set; } = new();
}

public class SplitterPane : TelerikComponentBase, IDisposable
{
    [CascadingParameter] private TelerikSplitter Splitter { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public string Size { get; set; }
    /// <summary>
    /// Not read, and no collapse control is rendered, unlike Telerik's splitbar arrows, so a pane
    /// collapses only through SetState.
    /// </summary>
    [Parameter] public bool Collapsible { get; set; }
    [Parameter] public bool Resizable { get; set; } = true;

    internal string CurrentSize { get; set; }
    internal bool IsCollapsed { get; set; }
    private bool _init;

    protected override void OnInitialized()
    {
        Splitter?.AddPane(this);
    }

    protected override void OnParametersSet()
    {
        if (!_init || Size != null) CurrentSize = Size ?? CurrentSize;
        _init = true;
    }

    internal void Refresh() => StateHasChanged();

    public void Dispose() => Splitter?.RemovePane(this);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var vertical = Splitter?.Orientation == SplitterOrientation.Vertical;
        var basis = IsCollapsed ? "0" : CurrentSize;
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-pane" + (IsCollapsed ? " k-collapsed" : "")));
        b.AddAttribute(3, "style", Style((basis != null ? $"flex:0 0 {basis};" : "flex:1 1 0;") + (vertical ? "min-height:0;" : "min-width:0;") + "overflow:auto;position:relative" + (IsCollapsed ? ";display:none" : "")));
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

public class TelerikSplitter : TelerikComponentBase
{
    private readonly List<SplitterPane> _panes = new();

    [Parameter] public RenderFragment SplitterPanes { get; set; }
    [Parameter] public SplitterOrientation Orientation { get; set; }
    [Parameter] public EventCallback<SplitterResizeEventArgs> OnResize { get; set; }

    internal void AddPane(SplitterPane p) { if (!_panes.Contains(p)) _panes.Add(p); }
    internal void RemovePane(SplitterPane p) => _panes.Remove(p);

    public SplitterState GetState() => new()
    {
        Panes = _panes.Select(p => new SplitterPaneState { Size = p.CurrentSize, Collapsed = p.IsCollapsed }).ToList()
    };

    public void SetState(SplitterState state)
    {
        if (state?.Panes == null) return;
        for (var i = 0; i < _panes.Count && i < state.Panes.Count; i++)
        {
            _panes[i].CurrentSize = state.Panes[i].Size;
            _panes[i].IsCollapsed = state.Panes[i].Collapsed;
            _panes[i].Refresh();
        }
    }

    /// <summary>Sets a pane's size (from the resize handle) and tells OnResize.</summary>
    private async Task Resize(int index, double deltaPercent)
    {
        var p = _panes[index];
        // Only a percentage size is read, and any other size counts as 50. For example, 300px
        // becomes 45% after one shrink click. Results are clamped to 5–95, so 93% plus 5 gives
        // 95%.
        var cur = p.CurrentSize != null && p.CurrentSize.EndsWith('%') && double.TryParse(p.CurrentSize.TrimEnd('%'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 50;
        p.CurrentSize = Math.Clamp(cur + deltaPercent, 5, 95).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "%";
        p.Refresh();
        await OnResize.InvokeAsync(new SplitterResizeEventArgs());
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var vertical = Orientation == SplitterOrientation.Vertical;
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-splitter k-splitter-" + (vertical ? "vertical" : "horizontal")));
        b.AddAttribute(3, "style", Style("position:relative;display:flex;flex-direction:" + (vertical ? "column" : "row") + (Height == null ? ";height:100%" : "")));
        b.OpenComponent<CascadingValue<TelerikSplitter>>(4);
        b.AddComponentParameter(5, "Value", this);
        b.AddComponentParameter(6, "IsFixed", true);
        b.AddComponentParameter(7, "ChildContent", SplitterPanes);
        b.CloseComponent();
        b.OpenComponent<DeferredContent>(8);
        b.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderHandles);
        b.CloseComponent();
        b.CloseElement();
    }

    private void RenderHandles(RenderTreeBuilder b)
    {
        // The resize handles: each grows or shrinks the pane before it by 5 %.
        var resizable = _panes.Select((p, i) => (p, i)).Where(x => x.p.Resizable && x.p.CurrentSize != null && x.i < _panes.Count - 1).ToList();
        if (resizable.Count == 0) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "k-splitbar-controls");
        b.AddAttribute(2, "style", "position:absolute;top:0;left:50%;z-index:5;opacity:.6");
        foreach (var (p, i) in resizable)
        {
            b.OpenElement(3, "button");
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "class", "k-button k-splitbar-button");
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Resize(i, -5)));
            b.AddContent(7, Orientation == SplitterOrientation.Vertical ? "\u25B4" : "\u25C2");
            b.CloseElement();
            b.OpenElement(8, "button");
            b.AddAttribute(9, "type", "button");
            b.AddAttribute(10, "class", "k-button k-splitbar-button");
            b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Resize(i, 5)));
            b.AddContent(12, Orientation == SplitterOrientation.Vertical ? "\u25BE" : "\u25B8");
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class TabStripTab : TelerikComponentBase, IDisposable
{
    [CascadingParameter] private TelerikTabStrip TabStrip { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void OnInitialized() => TabStrip?.AddTab(this);
    public void Dispose() => TabStrip?.RemoveTab(this);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (TabStrip == null || !TabStrip.IsActive(this)) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Css("k-tabstrip-content k-active"));
        b.AddAttribute(2, "role", "tabpanel");
        b.AddContent(3, ChildContent);
        b.CloseElement();
    }

    internal void Refresh() => StateHasChanged();
}

public class TelerikTabStrip : TelerikComponentBase
{
    private readonly List<TabStripTab> _tabs = new();
    /// <summary>
    /// Selection lives only here, with no ActiveTabIndex parameter or change event as in Telerik.
    /// An index past the last tab shows the last tab.
    /// </summary>
    private int _active;

    [Parameter] public RenderFragment ChildContent { get; set; }

    internal void AddTab(TabStripTab t)
    {
        if (_tabs.Contains(t)) return;
        _tabs.Add(t);
        // a tab that shows up later (e.g. inside an AuthorizeView) gets its header too
        if (_rendered) InvokeAsync(StateHasChanged);
    }

    private bool _rendered;
    private int _headerCount;

    protected override void OnAfterRender(bool firstRender)
    {
        _rendered = true;
        // tabs that registered after the headers were drawn in the same pass
        if (_headerCount != _tabs.Count) StateHasChanged();
    }
    internal void RemoveTab(TabStripTab t) => _tabs.Remove(t);
    internal bool IsActive(TabStripTab t) => _tabs.IndexOf(t) == Math.Min(_active, Math.Max(0, _tabs.Count - 1));

    private void Select(int i)
    {
        _active = i;
        foreach (var t in _tabs) t.Refresh();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-tabstrip"));
        b.AddAttribute(3, "style", Style("display:flex;flex-direction:column"));
        b.OpenComponent<CascadingValue<TelerikTabStrip>>(4);
        b.AddComponentParameter(5, "Value", this);
        b.AddComponentParameter(6, "IsFixed", true);
        b.AddComponentParameter(7, "ChildContent", ChildContent);
        b.CloseComponent();
        b.OpenComponent<DeferredContent>(8);
        b.AddComponentParameter(9, "ChildContent", (RenderFragment)(h =>
        {
            h.OpenElement(0, "ul");
            h.AddAttribute(1, "class", "k-tabstrip-items");
            h.AddAttribute(2, "role", "tablist");
            h.AddAttribute(3, "style", "order:-1;display:flex;gap:.25rem;list-style:none;margin:0;padding:0");
            _headerCount = _tabs.Count;
            for (var i = 0; i < _tabs.Count; i++)
            {
                var index = i;
                var tab = _tabs[i];
                h.OpenElement(4, "li");
                h.SetKey(tab);
                h.AddAttribute(5, "role", "tab");
                h.AddAttribute(6, "class", "k-item" + (IsActive(tab) ? " k-active" : ""));
                h.AddAttribute(7, "style", "cursor:pointer;padding:.25rem .75rem");
                h.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(index)));
                h.AddContent(9, tab.Title);
                h.CloseElement();
            }
            h.CloseElement();
        }));
        b.CloseComponent();
        b.CloseElement();
    }
}

public class TelerikDialog : TelerikComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public bool ShowCloseButton { get; set; } = true;
    [Parameter] public DialogButtonsLayout ButtonsLayout { get; set; }
    [Parameter] public RenderFragment DialogContent { get; set; }
    [Parameter] public RenderFragment DialogButtons { get; set; }

    private async Task Close()
    {
        Visible = false;
        await VisibleChanged.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "k-overlay");
        b.AddAttribute(2, "style", "position:fixed;inset:0;background:rgba(0,0,0,.4);z-index:900");
        b.CloseElement();
        b.OpenElement(4, "div");
        b.AddMultipleAttributes(5, OtherAttributes);
        b.AddAttribute(6, "class", Css("k-dialog k-window"));
        b.AddAttribute(7, "role", "dialog");
        b.AddAttribute(8, "style", Style("position:fixed;left:50%;top:50%;transform:translate(-50%,-50%);z-index:901;display:flex;flex-direction:column"));
        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", "k-window-titlebar k-dialog-titlebar");
        b.OpenElement(11, "span");
        b.AddAttribute(12, "class", "k-window-title k-dialog-title");
        b.AddContent(13, Title);
        b.CloseElement();
        if (ShowCloseButton)
        {
            b.OpenElement(15, "button");
            b.AddAttribute(16, "type", "button");
            b.AddAttribute(17, "class", "k-button k-window-titlebar-action");
            b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            b.AddContent(19, "\u2715");
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "k-window-content k-dialog-content");
        b.AddContent(22, DialogContent);
        b.CloseElement();
        if (DialogButtons != null)
        {
            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "k-actions k-dialog-actions k-actions-" + ButtonsLayout.ToString().ToLowerInvariant());
            b.AddAttribute(25, "style", "display:flex;gap:.5rem;justify-content:" + ButtonsLayout switch
            {
                DialogButtonsLayout.End => "flex-end", DialogButtonsLayout.Center => "center",
                DialogButtonsLayout.Stretch => "stretch", _ => "flex-start"
            });
            b.AddContent(26, DialogButtons);
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class TelerikDrawer<TItem> : TelerikComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; }

    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public bool Expanded { get; set; }
    [Parameter] public EventCallback<bool> ExpandedChanged { get; set; }
    [Parameter] public bool MiniMode { get; set; }
    [Parameter] public DrawerMode Mode { get; set; }
    [Parameter] public TItem SelectedItem { get; set; }
    [Parameter] public EventCallback<TItem> SelectedItemChanged { get; set; }
    [Parameter] public RenderFragment DrawerContent { get; set; }

    /// <summary>
    /// These field names are fixed, unlike Telerik's Drawer, where TextField, UrlField and
    /// IconField are parameters with these defaults.
    /// </summary>
    private const string TextField = "Text", UrlField = "Url", IconField = "Icon", SeparatorField = "Separator";

    public async Task ToggleAsync()
    {
        Expanded = !Expanded;
        await ExpandedChanged.InvokeAsync(Expanded);
        StateHasChanged();
    }

    private async Task Select(TItem item)
    {
        SelectedItem = item;
        await SelectedItemChanged.InvokeAsync(item);
        if (MemberAccess.Get(item, UrlField) is string url && url.Length > 0) Navigation.NavigateTo(url);
        // Mode matters only here. The drawer is always laid out beside the content, whereas
        // Telerik's Overlay mode draws it over the page.
        if (Mode == DrawerMode.Overlay && Expanded) await ToggleAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-drawer-container" + (Expanded ? " k-drawer-expanded" : "") + (MiniMode ? " k-drawer-mini" : "")));
        b.AddAttribute(3, "style", Style("display:flex;height:100%"));
        if (Expanded || MiniMode)
        {
            b.OpenElement(4, "nav");
            b.AddAttribute(5, "class", "k-drawer");
            b.OpenElement(6, "ul");
            b.AddAttribute(7, "class", "k-drawer-items");
            b.AddAttribute(8, "style", "list-style:none;margin:0;padding:0");
            foreach (var item in Data ?? [])
            {
                b.OpenElement(9, "li");
                b.SetKey(item);
                if (MemberAccess.Get(item, SeparatorField) is true)
                {
                    b.AddAttribute(10, "class", "k-drawer-separator");
                    b.CloseElement();
                    continue;
                }
                b.AddAttribute(11, "class", "k-drawer-item" + (Equals(item, SelectedItem) ? " k-selected" : ""));
                b.AddAttribute(12, "style", "cursor:pointer;display:flex;gap:.5rem;align-items:center;padding:.5rem");
                b.AddAttribute(13, "title", FilterUtil.Format(MemberAccess.Get(item, TextField)));
                b.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(item)));
                IconRenderer.Render(b, MemberAccess.Get(item, IconField));
                if (Expanded)
                {
                    b.OpenElement(16, "span");
                    b.AddAttribute(17, "class", "k-item-text");
                    b.AddContent(18, FilterUtil.Format(MemberAccess.Get(item, TextField)));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenElement(19, "div");
        b.AddAttribute(20, "class", "k-drawer-content");
        b.AddAttribute(21, "style", "flex:1 1 0;min-width:0;display:flex;flex-direction:column");
        b.AddContent(22, DrawerContent);
        b.CloseElement();
        b.CloseElement();
    }
}

/// <summary>
/// Opens only when ShowAsync is called, whereas Telerik's context menu can also attach itself
/// through its Selector parameter, which this stub lacks. Nested items open as an indented list
/// inside the same popup, at most 16 levels deep, instead of as fly-out submenus.
/// </summary>
public class TelerikContextMenu<TItem> : TelerikComponentBase
{
    private bool _open;
    private double _x, _y;
    private readonly HashSet<object> _expanded = new();

    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public string TextField { get; set; } = "Text";
    [Parameter] public string ItemsField { get; set; } = "Items";
    [Parameter] public EventCallback<TItem> OnClick { get; set; }
    // the names some callers use for the same two
    [Parameter] public string ChildrenField { get => ItemsField; set => ItemsField = value; }
    [Parameter] public EventCallback<TItem> OnItemClick { get; set; }

    private const string IconField = "Icon", DisabledField = "Disabled", SeparatorField = "Separator";

    /// <summary>Opens the menu at the given page coordinates.</summary>
    public Task ShowAsync(double x, double y)
    {
        _x = x; _y = y; _open = true;
        _expanded.Clear();
        return InvokeAsync(StateHasChanged);
    }

    private async Task Clicked(TItem item)
    {
        if (MemberAccess.Get(item, ItemsField) is IEnumerable children && children.Cast<object>().Any())
        {
            if (!_expanded.Remove(item)) _expanded.Add(item);
            return;
        }
        _open = false;
        await OnClick.InvokeAsync(item);
        await OnItemClick.InvokeAsync(item);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!_open) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "k-overlay k-context-menu-overlay");
        b.AddAttribute(2, "style", "position:fixed;inset:0;z-index:950");
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = false));
        b.AddAttribute(4, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, () => _open = false));
        b.AddEventPreventDefaultAttribute(5, "oncontextmenu", true);
        b.CloseElement();
        b.OpenElement(6, "div");
        b.AddMultipleAttributes(7, OtherAttributes);
        b.AddAttribute(8, "class", Css("k-context-menu k-popup"));
        b.AddAttribute(9, "style", FormattableString.Invariant($"position:fixed;left:{_x}px;top:{_y}px;z-index:951"));
        RenderItems(b, Data ?? [], 0);
        b.CloseElement();
    }

    private void RenderItems(RenderTreeBuilder b, IEnumerable<TItem> items, int depth)
    {
        b.OpenRegion(100 + depth);
        b.OpenElement(0, "ul");
        b.AddAttribute(1, "class", "k-menu-group");
        b.AddAttribute(2, "role", "menu");
        b.AddAttribute(3, "style", "list-style:none;margin:0;padding:0" + (depth > 0 ? ";padding-left:1rem" : ""));
        foreach (var item in items)
        {
            b.OpenElement(4, "li");
            b.SetKey(item);
            if (MemberAccess.Get(item, SeparatorField) is true)
            {
                b.AddAttribute(5, "class", "k-separator");
                b.AddAttribute(6, "role", "separator");
                b.CloseElement();
                continue;
            }
            var disabled = MemberAccess.Get(item, DisabledField) is true;
            b.AddAttribute(7, "class", "k-item k-menu-item" + (disabled ? " k-disabled" : ""));
            b.AddAttribute(8, "role", "menuitem");
            b.OpenElement(9, "span");
            b.AddAttribute(10, "class", "k-link k-menu-link");
            b.AddAttribute(11, "style", "display:flex;gap:.5rem;align-items:center;cursor:pointer;padding:.25rem .75rem" + (disabled ? ";opacity:.5;pointer-events:none" : ""));
            if (!disabled) b.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clicked(item)));
            IconRenderer.Render(b, MemberAccess.Get(item, IconField));
            b.AddContent(14, FilterUtil.Format(MemberAccess.Get(item, TextField)));
            var children = MemberAccess.Get(item, ItemsField) is IEnumerable e ? e.OfType<TItem>().ToList() : new List<TItem>();
            if (children.Count > 0) b.AddContent(15, " \u25B8");
            b.CloseElement();
            if (children.Count > 0 && _expanded.Contains(item) && depth < 16) RenderItems(b, children, depth + 1);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }
}

/// <summary>
/// Renders every item through Template, with none of the paging, header or edit templates of
/// Telerik's ListView.
/// </summary>
public class TelerikListView<TItem> : TelerikComponentBase
{
    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public RenderFragment<TItem> Template { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, OtherAttributes);
        b.AddAttribute(2, "class", Css("k-listview"));
        b.AddAttribute(3, "style", Style());
        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "k-listview-content");
        foreach (var item in Data ?? [])
        {
            b.OpenElement(7, "div");
            b.SetKey(item);
            b.AddAttribute(8, "class", "k-listview-item");
            if (Template != null) b.AddContent(9, Template(item));
            else b.AddContent(10, FilterUtil.Format(item));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }
}
