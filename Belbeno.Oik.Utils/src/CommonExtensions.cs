using System;
using System.Collections.Generic;
using System.Threading;

namespace Belbeno.Oik.Utils;

public static class StringExtensions
{
    public static bool EqualsIgnoreCase(this string value, string other) =>
        string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    /// <summary>The text with its first letter in lower case (script names from enum names).</summary>
    public static string ToLowerFirstChar(this string value) =>
        string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];

    /// <summary>The first <paramref name="maxLength"/> characters of a longer text; a shorter one as it is.</summary>
    public static string TruncateIfLongerThan(this string value, int maxLength) =>
        value != null && value.Length > maxLength ? value[..maxLength] : value;
}

public static class DictionaryExtensions
{
    /// <summary>Adds the pairs; a key already there is replaced.</summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> source)
    {
        foreach (var (key, value) in source)
            target[key] = value;
    }

    /// <summary>The value under the key, or the default when the key is null or absent.</summary>
    public static TValue GetValOrDef<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue defaultValue = default) =>
        key is not null && source.TryGetValue(key, out var value) ? value : defaultValue;
}

public static class TimerExtensions
{
    /// <summary>Fires once after the delay (milliseconds); the callback starts it again when it repeats.</summary>
    public static void StartTimer(this Timer timer, int delay) =>
        timer.Change(delay, Timeout.Infinite);

    public static void StopTimer(this Timer timer) =>
        timer.Change(Timeout.Infinite, Timeout.Infinite);
}
