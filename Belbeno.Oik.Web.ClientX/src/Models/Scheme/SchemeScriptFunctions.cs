/*
 * Builds one fixed table of the functions that scheme scripts can call, for the help popup. Each
 * entry pairs a SchemeScriptFn value with a description, an argument-list suffix and an
 * example-arguments suffix. SchemeScriptFnInfo turns the enum value into its script spelling
 * through SchemeScriptFnExtensions and puts it in front of both suffixes, so the displayed name
 * always comes from the enum member and is never typed by hand. The table is built once, when the
 * static class is first used. An enum member with no entry here is simply absent from the table.
 */
using System;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Известные функции доступные для выполнения скриптами схемы</summary>
    /// <remarks>
    /// Вариант с Source Generators здесь вряд ли будет полезен, 
    /// потому что создание собственного генератора превращается в часы рефакторинга:
    /// 1) функции состоят из наборов из нескольких файлов,
    /// 2) внутри файлов в пространстве имен может находиться более одного объявления,
    /// 3) весь код компилируется в одну библиотеку
    /// </remarks>
    public static class SchemeScriptFunctions
    {
        /// <summary>
        /// Для отображения во всплывающей подсказке</summary>
        public static readonly SchemeScriptFnInfo[] KnownFunctions = new SchemeScriptFnInfo[]
        {
            new (
                SchemeScriptFn.AllowTelecontrol, 
                "Разрешает выполнение команд телеуправления в данном скрипте",
                "()",
                "()"
            ),
            new (
                SchemeScriptFn.OverrideUpdateInterval, 
                "Устанавливает интервал для обновления телеметрии на схеме (в миллисекундах)",
                "(int)",
                "(1000)"
            ),
            new (
                SchemeScriptFn.OverrideTickInterval, 
                "Устанавливает интервал для вызова циклического обновления скрипта (в миллисекундах)",
                "(int)",
                "(1000)"
            ),
            new (
                SchemeScriptFn.InvokeUpdateOnScaleChanged, 
                "Указывает выполнять команду циклического изменения\nпри изменении масштаба схемы",
                "()",
                "()"
            ),
            new (
                SchemeScriptFn.SetElementProperty,
                "Устанавливает значения свойства для элемента с заданным ID\nСправочник свойств доступен отдельно",
                "(int, string, string)",
                "(id, '', '')"
            ),
            new (
                SchemeScriptFn.GetElementProperty,
                "Возвращает значения свойства для элемента с заданным ID\nСправочник свойств доступен отдельно",
                "(int, string) : object",
                "(id, '', '')"
            ),
            new (
                SchemeScriptFn.GetCurrentScale,
                "Возвращает значение текущего масштаба схемы",
                "() : float",
                "()"
            ),
            new (
                SchemeScriptFn.InitTmStatus, 
                "Инициализирует сигнал с заданным адресом (канал, кп, объект)\nРезультат используется для дальнейшего вызова ТМ-функций", 
                "(int, int, int) : int",
                "(ch, rtu, obj)"
            ),
            new (
                SchemeScriptFn.InitTmAnalog, 
                "Инициализирует измерение с заданным адресом (канал, кп, объект)\nРезультат используется для дальнейшего вызова ТМ-функций", 
                "(int, int, int) : int",
                "(ch, rtu, obj)"
            ),
            new (
                SchemeScriptFn.GetTmStatus, 
                "Возвращает состояние сигнала (0 - откл, 1 - вкл)",
                "(int) : int",
                "(ts)"
            ),
            new (
                SchemeScriptFn.IsTmStatusOn, 
                "Возвращает, является ли сигнал включенным",
                "(int) : bool",
                "(ts)"
            ),
            new (
                SchemeScriptFn.IsTmStatusFlagRaised,
                "Возвращает, взведён ли флаг сигнала\nСправочник флагов доступен отдельно",
                "(int, int) : bool",
                "(ts, 1)"
            ),
            new (
                SchemeScriptFn.GetTmAnalog,
                "Возвращает значение измерения",
                "(int) : float",
                "(ti)"
            ),
            new (
                SchemeScriptFn.GetTmAnalogValueString,
                "Возвращает значение измерения в текстовом виде\nС учетом количества знаков после запятой",
                "(int) : string",
                "(ti)"
            ),
            new (
                SchemeScriptFn.IsTmAnalogFlagRaised, 
                "Возвращает, взведен ли флаг измерения\nСправочник флагов доступен отдельно",
                "(int, int) : bool",
                "(ti, 1)"
            ),
            new (
                SchemeScriptFn.Telecontrol, 
                "Подает команду ТУ (1 - вкл, 0 - откл) для сигнала",
                "(int, int)",
                "(ts, 1)"
            ),
            new (
                SchemeScriptFn.TelecontrolByAddr, 
                "Подает команду ТУ (1 - вкл, 0 - откл) для сигнала\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, 1)"
            ),
            new (
                SchemeScriptFn.SwitchTmStatus, 
                "Переключает состояние сигнала",
                "(int)",
                "(ts)"
            ),
            new (
                SchemeScriptFn.SetTmStatus, 
                "Устанавливает новое состояние (1 - вкл, 0 - откл) сигнала",
                "(int, int)",
                "(ts, 1)"
            ),
            new (
                SchemeScriptFn.SetTmStatusByAddr, 
                "Устанавливает новое состояние (1 - вкл, 0 - откл) сигнала\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, 1)"
            ),
            new (
                SchemeScriptFn.RaiseTmStatusFlag, 
                "Взводит флаг сигнала (cправочник флагов доступен отдельно)",
                "(int, int)",
                "(ts, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.RaiseTmStatusFlagByAddr, 
                "Взводит флаг сигнала (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.ClearTmStatusFlag, 
                "Снимает флаг сигнала (cправочник флагов доступен отдельно)",
                "(int, int)",
                "(ts, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.ClearTmStatusFlagByAddr, 
                "Снимает флаг сигнала (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.TeleregulateByStepUp, 
                "Подает команду регулирования (увеличить на единицу) для измерения",
                "(int)",
                "(ti)"
            ),
            new (
                SchemeScriptFn.TeleregulateByStepUpByAddr, 
                "Подает команду регулирования (увеличить на единицу) для измерения\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int)",
                "(0, 1, 1)"
            ),
            new (
                SchemeScriptFn.TeleregulateByStepDown, 
                "Подает команду регулирования (уменьшить на единицу) для измерения",
                "(int)",
                "(ti)"
            ),
            new (
                SchemeScriptFn.TeleregulateByStepDownByAddr, 
                "Подает команду регулирования (уменьшить на единицу) для измерения\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int)",
                "(0, 1, 1)"
            ),
            new (
                SchemeScriptFn.TeleregulateByCode, 
                "Подает команду регулирования (по коду) для измерения",
                "(int, int)",
                "(ti, 3)"
            ),
            new (
                SchemeScriptFn.TeleregulateByCodeByAddr, 
                "Подает команду регулирования (по коду) для измерения\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, 3)"
            ),
            new (
                SchemeScriptFn.TeleregulateByValue, 
                "Подает команду регулирования (по значению) для измерения",
                "(int, float)",
                "(ti, 3.14)"
            ),
            new (
                SchemeScriptFn.TeleregulateByValueByAddr, 
                "Подает команду регулирования (по значению) для измерения\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, float)",
                "(0, 1, 1, 3.14)"
            ),
            new (
                SchemeScriptFn.SetTmAnalog,
                "Устанавливает новое значение измерения",
                "(int, float)",
                "(ti, 3.14)"
            ),
            new (
                SchemeScriptFn.SetTmAnalogByAddr,
                "Устанавливает новое значение измерения\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, float)",
                "(0, 1, 1, 3.14)"
            ),
            new (
                SchemeScriptFn.RaiseTmAnalogFlag,
                "Взводит флаг измерения (cправочник флагов доступен отдельно)",
                "(int, int)",
                "(ti, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.RaiseTmAnalogFlagByAddr,
                "Взводит флаг измерения (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.ClearTmAnalogFlag,
                "Снимает флаг измерения (cправочник флагов доступен отдельно)",
                "(int, int)",
                "(ti, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.ClearTmAnalogFlagByAddr,
                "Снимает флаг измерения (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
                "(int, int, int, int)",
                "(0, 1, 1, tmFlagUnreliable)"
            ),
            new (
                SchemeScriptFn.ShowToast, 
                "Показывает короткое всплывающее окно с текстом сообщения",
                "(string)",
                "('')"
            ),
            new (
                SchemeScriptFn.ShowToastError, 
                "Показывает короткое всплывающее окно с текстом сообщения об ошибке",
                "(string)",
                "('')"
            ),
            new (
                SchemeScriptFn.Alert, 
                "Открывает модальное окно с текстом сообщения",
                "(string, string?)",
                "('Текст сообщения', 'Кнопка ОК')"
            ),
            new (
                SchemeScriptFn.Confirm, 
                "Открывает модальное окно с текстом вопроса и запроса подтверждения\nВозвращает false, если нажата кнопка отмены",
                "(string, string?) : bool",
                "('Текст подтверждения', 'Кнопка ОК')"
            ),
            new (
                SchemeScriptFn.Prompt, 
                "Открывает модальное окно со строкой ввода\nВозвращает null, если нажата кнопка отмены",
                "(string, string, string?) : string?",
                "('Текст подтверждения', 'УМОЛЧ.', 'Кнопка ОК')"
            ),
            new (
                SchemeScriptFn.LogDebug,
                "Записывает сообщение для отладки",
                "(string)",
                "('')"
            ),
        };
    }

    /// <summary>
    /// Describes one script function. Every property is get-only and set in the constructor, so
    /// Name, Signature and Example always agree with Fn for the life of the object.
    /// </summary>
    public class SchemeScriptFnInfo
    {
        /// <summary>
        /// The enum value is kept next to the derived strings so that a caller can map a help entry
        /// back to the function without parsing Name.
        /// </summary>
        public SchemeScriptFn Fn { get; }
        /// <summary>
        /// This is the script spelling of Fn, produced by
        /// SchemeScriptFnExtensions.ToLowerFirstChar. For example, SchemeScriptFn.ShowToast becomes
        /// showToast. It is an empty string when Fn is not a defined member of the enum, because
        /// Enum.GetName then returns null and the extension falls back to string.Empty.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Stored exactly as given. Many table entries embed a '\n' to split the text into two
        /// lines; the by-address variants use the second line for the address hint in the form
        /// (канал, кп, объект).
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Пример: <code>mySchemeFn (int, float) : string</code></summary>
        public string Signature { get; }
        /// <summary>
        /// Пример: <code>mySchemeFn (123, 0.123)</code></summary>
        public string Example { get; }

        /// <summary>
        /// signatureArgs and exampleArgs are suffixes, not whole strings. They must begin with the
        /// opening parenthesis and already contain any return-type text such as " : bool", because
        /// the constructor adds only the name in front of them.
        /// </summary>
        public SchemeScriptFnInfo(
            SchemeScriptFn fn, 
            string description, 
            string signatureArgs, 
            string exampleArgs)
        {
            // Fn is stored before the derived strings, and the derived strings are built from the
            // parameter, so every value comes from a single input.
            Fn = fn;
            // The name is computed once here and reused by the two lines below, which keeps all
            // three strings on one spelling and calls Enum.GetName only once per entry.
            Name = fn.ToLowerFirstChar();
            Description = description;
            // This is plain concatenation with no separator. For the Confirm entry, the name
            // confirm and the suffix "(string, string?) : bool" give "confirm(string, string?) :
            // bool". Any spacing therefore has to come from signatureArgs. If Name is empty,
            // Signature is just the suffix.
            Signature = Name + signatureArgs;
            // Examples follow the same rule: SetTmStatus with "(ts, 1)" gives "setTmStatus(ts,
            // 1)". Placeholders such as ts, ti and tmFlagUnreliable stay as plain text.
            // tmFlagUnreliable is the spelling that SchemeScriptTmFlagExtensions produces for
            // SchemeScriptTmFlag.TmFlagUnreliable, so the example matches a name listed in the
            // flag help.
            Example = Name + exampleArgs;
        }
    }

    /// <summary>
    /// This extension is what SchemeScriptFnInfo calls to get a function name. Enum.GetName returns
    /// the member name, or null for an undefined value. The string helper from the Util namespace
    /// then adjusts the first character, and a null result falls back to an empty string instead of
    /// throwing.
    /// </summary>
    public static class SchemeScriptFnExtensions
    {
        /// <summary>
        /// Для вызова в скриптах схемы</summary>
        /// <remarks>
        /// Например: allowTelecontrol</remarks>
        public static string ToLowerFirstChar(this SchemeScriptFn fn) =>
            Enum.GetName(typeof(SchemeScriptFn), fn)?.ToLowerFirstChar() ?? string.Empty;
    }
}
