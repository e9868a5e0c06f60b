/*
 * A group counts as checked when Children is non-null and every child is checked. An empty list
 * counts as checked, and a null list counts as unchecked.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public class BasicAccessRightGroup : IAccessRightsItem
    {
        public SecurityData SecurityData { get; set; } = null!;

        public List<IAccessRightsItem>? Children { get; set; }

        public bool IsChecked => Children?.All(x => x.IsChecked) ?? false;

        public string? Text => SecurityData.Text;
    }
}
