/*
 * Helpers for read-only collections: IsNullOrEmpty accepts null, while ForEach runs the action on
 * each item in order and throws on a null collection.
 */
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Utils
{
  public static class CollectionExtensions
  {
    public static bool IsNullOrEmpty<T>(this IReadOnlyCollection<T> items) => items == null || items.Count == 0;

    public static void ForEach<T>(this IReadOnlyCollection<T> items, Action<T> action)
    {
      foreach (var item in items)
      {
        action(item);
      }
    }
  }
}
