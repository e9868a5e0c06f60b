using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Belbeno.Oik.Modules.Documents.Models {
    /* Начало модели перечисления "ExcelSeriesType" */
    public enum ExcelSeriesType {
        /// <summary>
        /// Unknown is 0, which is also the default value of an unset field of this type.
        /// </summary>
        Unknown = 0,
        Retro = 1,
        ImpulseArchiveInstant = 2,
    }
    /* Конец модели перечисления "ExcelSeriesType" */
}
