/*
 * Turns an ExcelScriptTmFlag member into its script-visible name, the global name the engine
 * defines for it.
 */
using System;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Models;

public static class ExcelScriptTmFlagExtensions
{
    public static string ToLowerFirstChar(this ExcelScriptTmFlag flag)
    {
        return Enum.GetName(typeof(ExcelScriptTmFlag), flag)?.ToLowerFirstChar() ?? string.Empty;
    }
}
