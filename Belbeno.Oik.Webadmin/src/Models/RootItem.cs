/*
 * Holds the top-level list of calc items and reports changes to it.
 */
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;

public class RootItem : ICalcTreeItem
{
    private bool _modified;
    /// <summary>
    /// Counts only property changes of children; IsDirty also counts their file content.
    /// </summary>
    public bool Modified => _modified || (Children?.Any(x => x is CalcTreeItem { PropsModified: true }) ?? false);
    public List<ICalcTreeItem>? Children { get; set; }
    public string Name => string.Empty;

    public bool IsDirty => Modified || (Children?.Any(x => x is CalcTreeItem { Modified: true }) ?? false);

    public void AddChild(ICalcTreeItem item)
    {
        if (Children == null)
        {
            Children = new List<ICalcTreeItem> { item };
        }
        else
        {
            Children.Add(item);
        }

        _modified = true;
    }

    public void RemoveChild(ICalcTreeItem item)
    {
        if (Children == null) return;
        Children.Remove(item);
        _modified = true;
    }

    public void ClearModified()
    {
        // Children's own flags stay set, so Modified remains true while any child has
        // PropsModified.
        _modified = false;
    }
}
