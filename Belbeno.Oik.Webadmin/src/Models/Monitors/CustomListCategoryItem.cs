/*
 * A fixed tree node for user lists, with an empty Id, a title read from the L resource class and a
 * growable child list.
 */
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Models.Monitors;

public class CustomListCategoryItem : ITmsTreeItem, ICustomList
{
    public string Id => string.Empty;

    public string Title => L.TmsTreeItems__UserListCategoryItemTitle;

    public ICollection<ITmsTreeItem> Children { get; } = new List<ITmsTreeItem>();
}
