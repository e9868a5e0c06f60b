/*
 * A text-labelled, checkable tree node whose child list may be null.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public interface IAccessRightsItem
    {
        string Text { get; }
        List<IAccessRightsItem>? Children { get; set; }
        bool IsChecked { get; }
    }
}
