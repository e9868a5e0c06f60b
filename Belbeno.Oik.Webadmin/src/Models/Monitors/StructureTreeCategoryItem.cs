/*
 * A fixed tree node heading the structure tree, with an empty Id, a title read from the L resource
 * class and a growable child list.
 */
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Models.Monitors;

public class StructureTreeCategoryItem : ITmsTreeItem
{
    public string Id => string.Empty;

    public string Title => L.TmsTreeItems__StructureTreeCategoryTitle;

    public ICollection<ITmsTreeItem> Children { get; } = new List<ITmsTreeItem>();
}
