/*
 * Enumerates ten Tm flags with explicit values 0 to 9. The explicit numbers keep each flag's value
 * fixed even if members are reordered.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Belbeno.Oik.Modules.Documents.Models {
    /* Начало модели перечисления "ExcelScriptTmFlag" */
    public enum ExcelScriptTmFlag {
        TmFlagUnreliable = 0,
        TmFlagInvalid = 1,
        TmFlagAbnormal = 2,
        TmFlagManuallyBlocked = 3,
        TmFlagManuallySet = 4,
        /// <summary>
        /// The four level flags follow in order, from Level1 at 5 to Level4 at 8.
        /// </summary>
        TmFlagLevel1 = 5,
        TmFlagLevel2 = 6,
        TmFlagLevel3 = 7,
        TmFlagLevel4 = 8,
        TmFlagUnacked = 9,
    }
    /* Конец модели перечисления "ExcelScriptTmFlag" */
}
