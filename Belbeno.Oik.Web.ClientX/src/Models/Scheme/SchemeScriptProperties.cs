/*
 * Lists the element properties a scheme script may set, each with a type label and an example for
 * the help popup. The same list feeds a lower-case name lookup that resolves property names
 * written in script text. Names keep the exact spelling of the SchemeScriptProp members, unlike
 * function and flag names, which get a lower-case first letter. Static field initialisers run in
 * textual order before the static constructor body, so KnownProperties is complete before the
 * lookup is filled, and the lookup always mirrors the array.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Известные свойства для установки из скриптов схемы</summary>
    public static class SchemeScriptProperties
    {
        /// <summary>
        /// Для отображения во всплывающей подсказке</summary>
        public static readonly SchemeScriptPropInfo[] KnownProperties = new SchemeScriptPropInfo[]
        {
            new (
                SchemeScriptProp.IsHidden,
                "Является ли элемент скрытым для отображения",
                "bool",
                "true"
            ),
            new (
                SchemeScriptProp.ArePointerEventsDisabled,
                "Отключена ли реакция на мышь для элемента",
                "bool",
                "true"
            ),
            new (
                SchemeScriptProp.Z,
                "Координата z\nЧем выше это число, тем выше элемент на экране относительно других",
                "uint16",
                "100"
            ),
            new (
                SchemeScriptProp.X,
                "Координата x\nРаботает только для элементов с привязкой к центру",
                "float",
                "30"
            ),
            new (
                SchemeScriptProp.Y,
                "Координата Y\nРаботает только для элементов с привязкой к центру",
                "float",
                "30"
            ),
            new (
                SchemeScriptProp.X1,
                "Координата x1\nРаботает только для элементов с привязкой к прямоугольнику",
                "float",
                "10"
            ),
            new (
                SchemeScriptProp.X2,
                "Координата x2\nРаботает только для элементов с привязкой к прямоугольнику",
                "float",
                "50"
            ),
            new (
                SchemeScriptProp.Y1,
                "Координата y1\nРаботает только для элементов с привязкой к прямоугольнику",
                "float",
                "10"
            ),
            new (
                SchemeScriptProp.Y2,
                "Координата y2\nРаботает только для элементов с привязкой к прямоугольнику",
                "float",
                "50"
            ),
            new (
                SchemeScriptProp.IsMirrored,
                "Является ли элемент развернутым по горизонтальной оси\nРаботает не для всех элементов",
                "bool",
                "true"
            ),
            new (
                SchemeScriptProp.RotateAngle,
                "Угол поворота элемента (в градусах, по часовой стрелке)\nРаботает не для всех элементов",
                "int16",
                "0, 90, 270"
            ),
            new (
                SchemeScriptProp.ScalePower,
                "Коэффициент масштаба элемента (от -7 до +7)\nПо формуле Модус: РЕЗУЛЬТАТ = 2^(знач/2)",
                "int8",
                "-1, 0, +3"
            ),
            new (
                SchemeScriptProp.Color,
                "Основной цвет элемента (в формате #FFFFFF)\nДля разных элементов может иметь разное смысловое значение",
                "string",
                "#FF0000"
            ),
            new (
                SchemeScriptProp.BgColor,
                "Цвет фона элемента (в формате #FFFFFF)\nРаботает не для всех элементов",
                "string",
                "#FF0000"
            ),
            new (
                SchemeScriptProp.BorderColor,
                "Цвет границы элемента (в формате #FFFFFF)\nРаботает не для всех элементов",
                "string",
                "#FF0000"
            ),
            new (
                SchemeScriptProp.Text,
                "Текст элемента\nПоддерживается только для текста, метки и цифрового прибора",
                "string",
                "Текст"
            ),
        };

        /// <summary>
        /// Для извлечения значения свойства из текста, так как регистр может быть разный</summary>
        private static readonly Dictionary<string, SchemeScriptProp> LowerCaseProperties;

        /// <summary>
        /// Runs once, before the class is first used. If two entries had names that are equal
        /// ignoring case, or one property were listed twice, Dictionary.Add would throw. Type
        /// initialisation would then fail, and every later use of the class would throw
        /// TypeInitializationException.
        /// </summary>
        static SchemeScriptProperties()
        {
            // The dictionary uses the default ordinal comparer, so ignoring case depends entirely
            // on lower-casing both the keys and the queried names.
            LowerCaseProperties = new Dictionary<string, SchemeScriptProp>();
            foreach (var info in KnownProperties)
            {
                // Keys are lower-cased with the invariant culture so that matching does not depend
                // on the user's locale. TryParseProperty lowers its input the same way, so
                // "isHidden", "ISHIDDEN" and "IsHidden" all resolve to SchemeScriptProp.IsHidden.
                // An entry whose Name is empty would be stored under the key "".
                LowerCaseProperties.Add(info.Name.ToLowerInvariant(), info.Prop);
            }
        }

        /// <summary>
        /// Проверяет и возвращает соответствующее свойство, если оно поддерживается</summary>
        /// <remarks>
        /// В тексте скрипта регистр символов может отличаться</remarks>
        public static bool TryParseProperty(string name, out SchemeScriptProp prop) =>
            LowerCaseProperties.TryGetValue(name.ToLowerInvariant(), out prop);
    }

    /// <summary>
    /// Describes one settable property for the help popup. All values are fixed at construction.
    /// </summary>
    public class SchemeScriptPropInfo
    {
        /// <summary>
        /// This is the value TryParseProperty hands back when a script names this property in any
        /// letter case.
        /// </summary>
        public SchemeScriptProp Prop { get;}
        public string Name { get;}
        public string Description { get;}
        /// <summary>
        /// A type label such as bool, uint16 or string, stored as written.
        /// </summary>
        public string DataType { get;}
        /// <summary>
        /// Free text that may hold several sample values, for example "0, 90, 270" for RotateAngle
        /// or "-1, 0, +3" for ScalePower.
        /// </summary>
        public string Example { get;}

        public SchemeScriptPropInfo(SchemeScriptProp prop, string description, string dataType, string example)
        {
            Prop = prop;
            // The enum member name is kept as is, for example ScalePower. It is empty for an
            // undefined value because Enum.GetName returns null. The static constructor of
            // SchemeScriptProperties builds its lookup key from this Name.
            Name = Enum.GetName(typeof(SchemeScriptProp), prop) ?? string.Empty;
            Description = description;
            DataType = dataType;
            Example = example;
        }
    }
}
