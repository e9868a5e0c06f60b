using System;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Gives flags the same camel-case naming as functions, so both read alike in script text; an
    /// enum value with no declared name yields an empty string.
    /// </summary>
    public static class SchemeScriptTmFlagExtensions
    {
        /// <summary>
        /// Для вызова в скриптах схемы</summary>
        /// <remarks>
        /// Например: tmFlagUnreliable</remarks>
        public static string ToLowerFirstChar(this SchemeScriptTmFlag flag) =>
            Enum.GetName(typeof(SchemeScriptTmFlag), flag)?.ToLowerFirstChar() ?? string.Empty;
    }
}
