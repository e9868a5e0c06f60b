using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Belbeno.Oik.Modules.Documents.Models {
    /* Начало модели перечисления "ExcelScriptProp" */
    public enum ExcelScriptProp {
        /// <summary>
        /// The numbers are fixed explicitly; add new properties after IsItalic so existing values
        /// keep their meaning.
        /// </summary>
        Color = 0,
        BgColor = 1,
        BorderColor = 2,
        Text = 3,
        IsBold = 4,
        IsItalic = 5,
    }
    /* Конец модели перечисления "ExcelScriptProp" */
}
