/*
 * Lists the Excel script functions. They fall into groups: cell property access, Tm status and
 * analog queries, debug logging, file operations and interval overrides.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Belbeno.Oik.Modules.Documents.Models {
    /* Начало модели перечисления "ExcelScriptFn" */
    public enum ExcelScriptFn {
        /// <summary>
        /// The values are explicit and run from 0 to 18 without gaps. A new function should take
        /// the next free number so that existing numbers stay the same.
        /// </summary>
        SetCellProperty = 0,
        GetCellProperty = 1,
        GetLastUsedRow = 2,
        ClearCellsValues = 3,
        ClearCellsFormatting = 4,
        InitTmStatus = 5,
        InitTmAnalog = 6,
        GetTmStatus = 7,
        IsTmStatusOn = 8,
        IsTmStatusFlagRaised = 9,
        GetTmAnalog = 10,
        GetTmAnalogValueString = 11,
        IsTmAnalogFlagRaised = 12,
        LogDebug = 13,
        WriteToFile = 14,
        ReadFromFile = 15,
        DeleteFile = 16,
        OverrideUpdateInterval = 17,
        OverrideTickInterval = 18,
    }
    /* Конец модели перечисления "ExcelScriptFn" */
}
