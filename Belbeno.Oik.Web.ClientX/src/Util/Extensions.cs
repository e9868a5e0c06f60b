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

    /// <summary>
    /// The file name and the arguments of a process line: a quoted first part or the text up to the
    /// first space is the file name, the rest (trimmed) the arguments.
    /// </summary>
    public static (string, string) SplitFilenameArguments(this string processInfo)
    {
        var s = (processInfo ?? string.Empty).Trim();
        if (s.StartsWith('"'))
        {
            var end = s.IndexOf('"', 1);
            return end < 0 ? (s.Trim('"'), string.Empty) : (s[1..end], s[(end + 1)..].Trim());
        }

        var space = s.IndexOf(' ');
        return space < 0 ? (s, string.Empty) : (s[..space], s[(space + 1)..].Trim());
    }
}

public static class TimerExtensions
{
    /// <summary>Fires once after the delay (milliseconds).</summary>
    public static void StartTimer(this System.Threading.Timer timer, int delay) =>
        timer.Change(delay, System.Threading.Timeout.Infinite);

    public static void StopTimer(this System.Threading.Timer timer) =>
        timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
}

public static class SkiaExtensions
{
    public static SKRect CopyRect(this SKRect rect) => new(rect.Left, rect.Top, rect.Right, rect.Bottom);
}
