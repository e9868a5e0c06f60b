/*
 * Tree node that groups user lists: a fixed localized title, an empty Id, and a child list whose
 * contents alone decide HasChildren.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Webadmin.Models.Monitors
{
    public class UserListCategoryItem : ITmsTreeItem
    {
        public string Id => string.Empty;

        public string Title => Resources.Models.TmsTreeItems_L.UserListCategoryItemTitle;

        public ICollection<ITmsTreeItem> Children { get; } = new List<ITmsTreeItem>();

        public bool HasChildren => Children.Any();
    }
}
