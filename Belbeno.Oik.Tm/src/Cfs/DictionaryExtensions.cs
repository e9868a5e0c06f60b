using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Tm.Utils
{
    public static class DictionaryExtensions
    {
        /// <summary>Значение по ключу, а без него - defaultValue.</summary>
        public static TValue ValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            TValue defaultValue = default)
        {
            return dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Значение по ключу (например, по коду языка), а без него - первое значение словаря.
        /// </summary>
        public static TValue ValueOrFirst<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null || dictionary.Count == 0)
            {
                return default;
            }
            return key != null && dictionary.TryGetValue(key, out var value) ? value : dictionary.Values.First();
        }

        /// <summary>Словари равны, если оба null или у них одни и те же пары.</summary>
        public static bool DictionaryEquals<TKey, TValue>(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null || x.Count != y.Count)
            {
                return false;
            }
            var comparer = EqualityComparer<TValue>.Default;
            return x.All(pair => y.TryGetValue(pair.Key, out var value) && comparer.Equals(pair.Value, value));
        }
    }
}
