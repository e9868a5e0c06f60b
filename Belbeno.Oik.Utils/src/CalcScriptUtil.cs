using System.Collections.Generic;
using System.Globalization;

namespace Belbeno.Oik.Utils;

// The desktop script engines (Excel dashboard, CIM scheme) split a function call as the web client does.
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
        {
            return (text, args);
        }
        var name = text[..open].Trim();
        var close = text.LastIndexOf(')');
        var inner = close > open ? text[(open + 1)..close] : text[(open + 1)..];

        var current = new System.Text.StringBuilder();
        char? quote = null;
        var wasQuoted = false;
        void Flush()
        {
            var item = current.ToString();
            current.Clear();
            if (wasQuoted)
            {
                args.Add(item);
            }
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
            {
                Flush();
            }
            else if (!wasQuoted)
            {
                current.Append(c);
            }
        }
        Flush();
        return (name, args);
    }
}
