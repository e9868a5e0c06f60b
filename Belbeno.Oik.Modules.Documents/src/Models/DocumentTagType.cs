using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Belbeno.Oik.Modules.Documents.Models {
    /* Начало модели перечисления "DocumentTagType" */
    public enum DocumentTagType {
        /// <summary>
        /// Values are set explicitly, so reordering members leaves each number unchanged.
        /// </summary>
        Custom = 0,
        Auto = 1,
    }
    /* Конец модели перечисления "DocumentTagType" */
}
