/*
 * Turns an ExcelScriptFn member into its script-visible name, or empty for undefined values.
 */
using System;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Models;

public static class ExcelScriptFnExtensions
{
    public static string ToLowerFirstChar(this ExcelScriptFn fn)
    {
        return Enum.GetName(typeof(ExcelScriptFn), fn)?.ToLowerFirstChar() ?? string.Empty;
    }
}
