using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Util;

public static class CollectionExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();

    /// <summary>Adds the pairs; a key already there is replaced.</summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> source)
    {
        foreach (var (key, value) in source)
        {
            target[key] = value;
        }
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
    {
        var index = 0;
        foreach (var item in source)
        {
            action(item, index++);
        }
    }

    public static TValue? GetValOrDef<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue? defaultValue = default)
        where TKey : notnull =>
        key is not null && source.TryGetValue(key, out var value) ? value : defaultValue;

    /// <summary>The index after this one in a ring of <paramref name="count"/> (0 after the last).</summary>
    public static int NextIndex(this int index, int count) => count <= 0 ? 0 : (index + 1) % count;
}

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

    public static bool EqualsIgnoreCase(this string? value, string? other) =>
        string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    public static bool ContainsIgnoreCase(this string? value, string? part) =>
        value is not null && part is not null && value.Contains(part, StringComparison.OrdinalIgnoreCase);

    public static string ToLowerFirstChar(this string value) =>
        string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];

    /// <summary>The function's name and its arguments from "name(arg, ...)".</summary>
    public static (string, List<object>) SplitFunctionArguments(this string functionInfo) =>
        CalcScriptUtil.SplitFunctionArguments(functionInfo);
}

public static class SkiaExtensions
{
    public static SKRect CopyRect(this SKRect rect) => new(rect.Left, rect.Top, rect.Right, rect.Bottom);
}
