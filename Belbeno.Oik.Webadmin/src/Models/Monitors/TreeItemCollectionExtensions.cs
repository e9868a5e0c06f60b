namespace Belbeno.Oik.Webadmin.Models.Monitors;

public static class TreeItemCollectionExtensions
{
    /// <summary>Adds the items to a tree item's children.</summary>
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items) collection.Add(item);
    }
}
