using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Belbeno.Oik.Utils;

/// <summary>
/// A calc-script function reference kept as one text value, "name(arg1, 'text', 2.5)": split into
/// the name and its arguments, and joined back.
/// </summary>
public static class CalcScriptUtil
{
    /// <summary>
    /// Splits "name(arg1, 'text', 2.5)" into the name and its arguments: quoted texts as strings,
    /// true/false as booleans, numbers as doubles, anything else as its text. No brackets: no
    /// arguments.
    /// </summary>
    public static (string, List<object>) SplitFunctionArguments(string functionInfo)
    {
        var args = new List<object>();
        var text = functionInfo?.Trim() ?? string.Empty;
        var open = text.IndexOf('(');
        if (open < 0)
            return (text, args);
        var name = text[..open].Trim();
        var close = text.LastIndexOf(')');
        var inner = close > open ? text[(open + 1)..close] : text[(open + 1)..];

        var current = new StringBuilder();
        char? quote = null;
        var wasQuoted = false;
        void Flush()
        {
            var item = current.ToString();
            current.Clear();
            if (wasQuoted)
                args.Add(item);
            else
            {
                item = item.Trim();
                if (item.Length == 0) return;
                if (bool.TryParse(item, out var b)) args.Add(b);
                else if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) args.Add(d);
                else args.Add(item);
            }
            wasQuoted = false;
        }
        foreach (var c in inner)
        {
            if (quote is not null)
            {
                if (c == quote) quote = null;
                else current.Append(c);
            }
            else if (c is '\'' or '"')
            {
                quote = c;
                wasQuoted = true;
                current.Clear();
            }
            else if (c == ',')
                Flush();
            else if (!wasQuoted)
                current.Append(c);
        }
        Flush();
        return (name, args);
    }

    /// <summary>Joins a function name and its arguments (as written) into "name(arg1, arg2)".</summary>
    public static string JoinFunctionNameArguments(string functionName, string[] arguments) =>
        $"{functionName}({string.Join(", ", arguments?.Where(a => a != null) ?? Enumerable.Empty<string>())})";

}

public static class CalcScriptExtensions
{
    public static (string, List<object>) SplitFunctionArguments(this string functionInfo) =>
        CalcScriptUtil.SplitFunctionArguments(functionInfo);

    /// <summary>
    /// The reference of the function that tells whether the function referred to is enabled:
    /// "name(args)" gives "nameIsEnabled(args)"; no function name gives null.
    /// </summary>
    public static string ToEnabledFunctionInfo(this string functionInfo)
    {
        var text = functionInfo?.Trim() ?? string.Empty;
        var open = text.IndexOf('(');
        var name = (open < 0 ? text : text[..open]).Trim();
        if (name.Length == 0)
            return null;
        return name + "IsEnabled" + (open < 0 ? string.Empty : text[open..]);
    }
}
