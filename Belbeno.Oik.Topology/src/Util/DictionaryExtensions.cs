/*
 * Adds every key-value pair of source to target one at a time; a duplicate key throws partway
 * through, keeping pairs already added.
 */
namespace Belbeno.Oik.Topology.Util;

public static class DictionaryExtensions
{
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target,
        IDictionary<TKey, TValue> source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        foreach (var element in source)
        {
            target.Add(element);
        }
    }
}
