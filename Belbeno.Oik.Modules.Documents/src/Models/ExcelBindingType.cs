using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Belbeno.Oik.Modules.Documents.Models {
    /* Начало модели перечисления "ExcelBindingType" */
    public enum ExcelBindingType {
        /// <summary>
        /// Each member has a fixed number, so any stored integer keeps its meaning if the members
        /// are reordered.
        /// </summary>
        Value = 0,
        Name = 1,
        Unit = 2,
    }
    /* Конец модели перечисления "ExcelBindingType" */
}
