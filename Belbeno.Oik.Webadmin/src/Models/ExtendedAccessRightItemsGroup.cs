/*
 * Checked only when Children is non-null and every child is checked. An empty list counts as
 * checked.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public class ExtendedAccessRightItemsGroup : IAccessRightsItem
    {
        public required string Text { get; init; } = string.Empty;

        public List<IAccessRightsItem>? Children { get; set; }

        public bool IsChecked => Children?.All(x => x.IsChecked) == true;
    }
}
