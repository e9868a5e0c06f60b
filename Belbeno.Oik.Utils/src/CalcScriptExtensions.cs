using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Utils;

/// <summary>
/// A calc-script function reference kept as one text value, "name(arg1, 'text', 2.5)": the forms
/// the scheme module (021) calls, around CalcScriptUtil.
/// </summary>
public static class CalcScriptExtensions
{
    public static (string, List<object>) SplitFunctionArguments(this string functionInfo) =>
        CalcScriptUtil.SplitFunctionArguments(functionInfo);

    /// <summary>Joins a function name and its arguments (as written) into "name(arg1, arg2)".</summary>
    public static string JoinFunctionNameArguments(string functionName, string[] arguments) =>
        $"{functionName}({string.Join(", ", arguments?.Where(a => a != null) ?? Enumerable.Empty<string>())})";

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
