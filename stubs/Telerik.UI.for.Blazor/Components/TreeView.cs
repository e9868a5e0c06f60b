// Stand-in for Telerik UI for Blazor: TelerikTreeView with its bindings. Draws flat data (ParentIdField) or
// hierarchical data (ItemsField) as nested lists, expands (ExpandedItems), checks with children and parents
// (CheckedItems), and fires OnItemDoubleClick.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

public class TreeViewItemDoubleClickEventArgs : EventArgs
{
    public object Item { get; set; }
    public EventArgs EventArgs { get; set; }
}

public class TreeViewBinding : ComponentBase, IDisposable
{
    [CascadingParameter] private TelerikTreeView TreeView { get; set; }
    [Parameter] public string ParentIdField { get; set; }

    protected override void OnInitialized() => TreeView?.AddBinding(this);
    public void Dispose() => TreeView?.RemoveBinding(this);
    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}

public class TelerikTreeView : TelerikComponentBase
{
    /// <summary>
    /// The field names are fixed here. A Telerik TreeViewBinding instead takes IdField, TextField,
    /// ItemsField, HasChildrenField and IconField as parameters, with these names as defaults.
    /// </summary>
    private const string IdField = "Id", TextField = "Text", ItemsField = "Items", HasChildrenField = "HasChildren", IconField = "Icon";
    private readonly List<TreeViewBinding> _bindings = new();

    [Parameter] public IEnumerable Data { get; set; }
    [Parameter] public RenderFragment TreeViewBindings { get; set; }
    [Parameter] public TreeViewCheckBoxMode CheckBoxMode { get; set; }
    [Parameter] public bool CheckChildren { get; set; }
    [Parameter] public bool CheckParents { get; set; }
    [Parameter] public IEnumerable<object> CheckedItems { get; set; } = [];
    [Parameter] public EventCallback<IEnumerable<object>> CheckedItemsChanged { get; set; }
    [Parameter] public IEnumerable<object> ExpandedItems { get; set; } = [];
    [Parameter] public EventCallback<IEnumerable<object>> ExpandedItemsChanged { get; set; }
    [Parameter] public EventCallback<TreeViewItemDoubleClickEventArgs> OnItemDoubleClick { get; set; }

    internal void AddBinding(TreeViewBinding b) { if (!_bindings.Contains(b)) _bindings.Add(b); }
    internal void RemoveBinding(TreeViewBinding b) => _bindings.Remove(b);

    /// <summary>
    /// Only the first binding that sets ParentIdField counts here. Telerik can give each level its
    /// own binding through the Level parameter.
    /// </summary>
    private string ParentIdField => _bindings.Select(b => b.ParentIdField).FirstOrDefault(f => f != null);

    private List<object> All => Data?.Cast<object>().ToList() ?? new List<object>();

    private IEnumerable<object> Children(object item, int level)
    {
        if (ParentIdField != null)
        {
            var id = MemberAccess.Get(item, IdField);
            return id == null ? [] : All.Where(i => Equals(MemberAccess.Get(i, ParentIdField), id));
        }
        return MemberAccess.Get(item, ItemsField) is IEnumerable e ? e.Cast<object>() : [];
    }

    private IEnumerable<object> Roots()
    {
        if (ParentIdField == null) return All;
        var ids = new HashSet<object>(All.Select(i => MemberAccess.Get(i, IdField)).Where(i => i != null));
        return All.Where(i => MemberAccess.Get(i, ParentIdField) is not { } p || !ids.Contains(p));
    }

    private IEnumerable<object> Descendants(object item, int level)
    {
        foreach (var c in Children(item, level))
        {
            yield return c;
            if (level < 64) foreach (var d in Descendants(c, level + 1)) yield return d;
        }
    }

    private object Parent(object item)
    {
        foreach (var (candidate, level) in Walk(Roots(), 0))
            if (Children(candidate, level).Contains(item)) return candidate;
        return null;
    }

    private IEnumerable<(object, int)> Walk(IEnumerable<object> items, int level)
    {
        foreach (var i in items)
        {
            yield return (i, level);
            if (level < 64) foreach (var x in Walk(Children(i, level), level + 1)) yield return x;
        }
    }

    private int LevelOf(object item) => Walk(Roots(), 0).Where(x => Equals(x.Item1, item)).Select(x => x.Item2).FirstOrDefault();

    /// <summary>
    /// Unlike the Telerik tree view, no OnExpand event fires. So an item whose HasChildren is true
    /// but that has no children shows a toggle that loads nothing.
    /// </summary>
    private async Task ToggleExpand(object item)
    {
        var list = (ExpandedItems ?? []).ToList();
        if (!list.Remove(item)) list.Add(item);
        ExpandedItems = list;
        await ExpandedItemsChanged.InvokeAsync(list);
    }

    private async Task ToggleCheck(object item, bool check)
    {
        var set = (CheckedItems ?? []).ToList();
        var affected = new List<object> { item };
        if (CheckBoxMode == TreeViewCheckBoxMode.Single) set.Clear();
        else if (CheckChildren) affected.AddRange(Descendants(item, LevelOf(item)));
        foreach (var a in affected)
        {
            set.Remove(a);
            if (check) set.Add(a);
        }
        // Parents are only checked or unchecked here. The Telerik tree view also shows a parent as
        // indeterminate when just some of its children are checked.
        if (CheckParents && CheckBoxMode == TreeViewCheckBoxMode.Multiple)
        {
            for (var p = Parent(item); p != null; p = Parent(p))
            {
                var allChecked = Children(p, LevelOf(p)).All(set.Contains);
                set.Remove(p);
                if (allChecked) set.Add(p);
            }
        }
        CheckedItems = set;
        await CheckedItemsChanged.InvokeAsync(set);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<TelerikTreeView>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", TreeViewBindings);
        b.CloseComponent();
        b.OpenComponent<DeferredContent>(4);
        b.AddComponentParameter(5, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(0, "div");
            t.AddMultipleAttributes(1, OtherAttributes);
            t.AddAttribute(2, "class", Css("k-treeview"));
            t.AddAttribute(3, "style", Style());
            RenderLevel(t, Roots(), 0);
            t.CloseElement();
        }));
        b.CloseComponent();
    }

    private void RenderLevel(RenderTreeBuilder b, IEnumerable<object> items, int level)
    {
        b.OpenRegion(10 + level);
        b.OpenElement(0, "ul");
        b.AddAttribute(1, "class", "k-treeview-group");
        b.AddAttribute(2, "style", "list-style:none;margin:0;padding-left:" + (level == 0 ? "0" : "1.25rem"));
        foreach (var item in items)
        {
            var children = Children(item, level).ToList();
            var hasChildren = children.Count > 0 || MemberAccess.Get(item, HasChildrenField) is true;
            var expanded = (ExpandedItems ?? []).Contains(item);
            b.OpenElement(3, "li");
            b.SetKey(item);
            b.AddAttribute(4, "class", "k-treeview-item");
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "k-treeview-mid");
            b.AddAttribute(7, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                e => OnItemDoubleClick.InvokeAsync(new TreeViewItemDoubleClickEventArgs { Item = item, EventArgs = e })));
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "k-treeview-toggle");
            b.AddAttribute(10, "style", "display:inline-block;width:1.25rem;cursor:pointer");
            if (hasChildren)
            {
                b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleExpand(item)));
                b.AddContent(12, expanded ? "\u25BE" : "\u25B8");
            }
            b.CloseElement();
            if (CheckBoxMode != TreeViewCheckBoxMode.None)
            {
                var isChecked = (CheckedItems ?? []).Contains(item);
                b.OpenElement(13, "input");
                b.AddAttribute(14, "type", "checkbox");
                b.AddAttribute(15, "class", "k-checkbox");
                b.AddAttribute(16, "checked", isChecked);
                b.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleCheck(item, e.Value is true)));
                b.CloseElement();
            }
            b.OpenElement(18, "span");
            b.AddAttribute(19, "class", "k-treeview-leaf");
            IconRenderer.Render(b, MemberAccess.Get(item, IconField));
            b.AddContent(22, FilterUtil.Format(MemberAccess.Get(item, TextField)));
            b.CloseElement();
            b.CloseElement();
            if (expanded && children.Count > 0 && level < 64) RenderLevel(b, children, level + 1);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }
}
