using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Belbeno.Oik.Utils;

/// <summary>Extension methods the desktop client calls with only Belbeno.Oik.Utils imported.</summary>
public static class DesktopExtensions
{
    public static bool ContainsIgnoreCase(this string text, string part) =>
        text != null && part != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);

    public static bool ContainsIgnoreCase(this IEnumerable<string> items, string value) =>
        items != null && items.Any(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));

    /// <summary>The text of the value's [Description], else its name.</summary>
    public static string GetDescription<TEnum>(this TEnum value) where TEnum : struct, Enum
    {
        var name = value.ToString();
        var field = typeof(TEnum).GetField(name);
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items) action(item);
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();

    /// <summary>The messages of the exception and its inner exceptions, outermost first.</summary>
    public static IList<string> ExceptionToStrings(this Exception exception)
    {
        var result = new List<string>();
        for (var e = exception; e != null; e = e.InnerException) result.Add(e.GetType().Name + ": " + e.Message);
        return result;
    }

    /// <summary>Writes the exception with its inner exceptions and stack traces to the console.</summary>
    public static void WriteExceptionToConsole(this Exception exception) => Console.WriteLine(exception);

    /// <summary>
    /// Whether the text holds the query: as a substring, or as a whole word when isWholeWord
    /// (bounded by non-word characters or the ends of the text).
    /// </summary>
    public static bool IsMatch(this string text, string query, bool isCaseSensitive, bool isWholeWord)
    {
        if (text == null) return false;
        if (!isWholeWord) return text.Contains(query, isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        return System.Text.RegularExpressions.Regex.IsMatch(text, @"\b" + System.Text.RegularExpressions.Regex.Escape(query) + @"\b",
            isCaseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>The text on one line: each line break becomes a space.</summary>
    public static string RemoveNewLines(this string text) =>
        text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');

    public static DateTime StripSeconds(this DateTime time) => time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMinute));

    public static DateTime StripMilliSeconds(this DateTime time) => time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
}

public static class MessageBoxUtils
{
    /// <summary>A message box listing the lines.</summary>
    public static MessageBoxResult ShowList(IEnumerable<string> lines, string caption, MessageBoxButton button, MessageBoxImage image) =>
        MessageBox.Show(string.Join(Environment.NewLine, lines ?? Array.Empty<string>()), caption, button, image);
}
