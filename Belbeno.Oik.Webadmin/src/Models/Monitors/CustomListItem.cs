/*
 * A leaf tree node for one user list. Id is always empty and Children is an empty array, so only
 * the title can change, through SetTitle.
 */
namespace Belbeno.Oik.Webadmin.Models.Monitors;

public class CustomListItem : ITmsTreeItem, ICustomList
{
    public string Id => string.Empty;

    public string Title { get; private set; }

    public ICollection<ITmsTreeItem> Children => Array.Empty<ITmsTreeItem>();

    public CustomListItem(string title)
    {
        Title = title;
    }

    public void SetTitle(string newTitle)
    {
        Title = newTitle;
    }
}
