/*
 * A tree node with an identifier, a title and a child collection.
 */
namespace Belbeno.Oik.Webadmin.Models.Monitors
{
    public interface ITmsTreeItem
    {
        string Id { get; }
        string Title { get; }
        ICollection<ITmsTreeItem> Children { get; }
    }
}
