/*
 * Holds the reference table of built-in script functions as SchemeScriptFnInfo entries, built once
 * when the class is first used. Each entry supplies only its enum code, a description with
 * embedded "\n" breaks, argument text and example argument text. The constructor derives the
 * display name from the code and prefixes it to both argument strings. Functions named Init take a
 * channel, RTU and object address and return an int that later telemetry calls take as their first
 * argument. Functions ending in ByAddr take that address directly instead of the handle. Nothing
 * checks the array for duplicate codes.
 */
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Справочник встроенных функций для скриптов элементов
/// </summary>
public static class SchemeScriptFunctions {
    
    /// <summary>
    /// Список встроенных функций, для которых существует краткое описание
    /// </summary>
    public static readonly SchemeScriptFnInfo[] KnownFunctions = {
        new(SchemeScriptFn.AllowTelecontrol, 
            "Разрешает выполнение команд телеуправления в данном скрипте", 
            "()", 
            "()"),
        new(SchemeScriptFn.OverrideUpdateInterval, 
            "Устанавливает интервал для обновления телеметрии на схеме (в миллисекундах)", 
            "(int)",
            "(1000)"),
        new(SchemeScriptFn.OverrideTickInterval, 
            "Устанавливает интервал для вызова циклического обновления скрипта (в миллисекундах)",
            "(int)", 
            "(1000)"),
        new(SchemeScriptFn.InvokeUpdateOnScaleChanged, 
            "Указывает выполнять команду циклического изменения\nпри изменении масштаба схемы", 
            "()", 
            "()"),
        new(SchemeScriptFn.SetElementProperty, 
            "Устанавливает значения свойства для элемента с заданным ID\nСправочник свойств доступен отдельно", 
            "(int, string, string)", 
            "(id, '', '')"),
        new(SchemeScriptFn.GetElementProperty, 
            "Возвращает значения свойства для элемента с заданным ID\nСправочник свойств доступен отдельно", 
            "(int, string) : object", 
            "(id, '', '')"),
        new(SchemeScriptFn.GetCurrentScale, 
            "Возвращает значение текущего масштаба схемы", 
            "() : float", 
            "()"),
        new(SchemeScriptFn.GetCurrentPageId, 
            "Возвращает номер текущей страницы схемы (начиная с 1)", 
            "() : int", 
            "()"),
        new(SchemeScriptFn.DoesElementExist, 
            "Возвращает, существует ли элемент с заданным ID на текущей странице схемы", 
            "(int) : bool", 
            "(id)"),
        new(SchemeScriptFn.InitTmStatus, 
            "Инициализирует сигнал с заданным адресом (канал, кп, объект)\nРезультат используется для дальнейшего вызова ТМ-функций", 
            "(int, int, int) : int", 
            "(ch, rtu, obj)"),
        new(SchemeScriptFn.InitTmAnalog, 
            "Инициализирует измерение с заданным адресом (канал, кп, объект)\nРезультат используется для дальнейшего вызова ТМ-функций", 
            "(int, int, int) : int", 
            "(ch, rtu, obj)"),
        new(SchemeScriptFn.GetTmStatus, 
            "Возвращает состояние сигнала (0 - откл, 1 - вкл)", 
            "(int) : int", 
            "(ts)"),
        new(SchemeScriptFn.IsTmStatusOn, 
            "Возвращает, является ли сигнал включенным", 
            "(int) : bool", 
            "(ts)"),
        new(SchemeScriptFn.IsTmStatusFlagRaised, 
            "Возвращает, взведён ли флаг сигнала\nСправочник флагов доступен отдельно", 
            "(int, int) : bool", 
            "(ts, 1)"),
        new(SchemeScriptFn.GetTmAnalog, 
            "Возвращает значение измерения",
            "(int) : float", 
            "(ti)"),
        new(SchemeScriptFn.GetTmAnalogValueString, 
            "Возвращает значение измерения в текстовом виде\nС учетом количества знаков после запятой",
            "(int) : string", 
            "(ti)"),
        new(SchemeScriptFn.IsTmAnalogFlagRaised, 
            "Возвращает, взведен ли флаг измерения\nСправочник флагов доступен отдельно", 
            "(int, int) : bool", 
            "(ti, 1)"),
        new(SchemeScriptFn.Telecontrol, 
            "Подает команду ТУ (1 - вкл, 0 - откл) для сигнала", 
            "(int, int)", 
            "(ts, 1)"),
        new(SchemeScriptFn.TelecontrolByAddr, 
            "Подает команду ТУ (1 - вкл, 0 - откл) для сигнала\nПо заданному адресу (канал, кп, объект)", 
            "(int, int, int, int)", 
            "(0, 1, 1, 1)"),
        new(SchemeScriptFn.SwitchTmStatus, 
            "Переключает состояние сигнала", 
            "(int)", 
            "(ts)"),
        new(SchemeScriptFn.SetTmStatus, 
            "Устанавливает новое состояние (1 - вкл, 0 - откл) сигнала",
            "(int, int)", 
            "(ts, 1)"),
        new(SchemeScriptFn.SetTmStatusByAddr, 
            "Устанавливает новое состояние (1 - вкл, 0 - откл) сигнала\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, int)", 
            "(0, 1, 1, 1)"),
        new(SchemeScriptFn.RaiseTmStatusFlag, 
            "Взводит флаг сигнала (cправочник флагов доступен отдельно)",
            "(int, int)", 
            "(ts, tmFlagUnreliable)"),
        new(SchemeScriptFn.RaiseTmStatusFlagByAddr, 
            "Взводит флаг сигнала (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, int)", 
            "(0, 1, 1, tmFlagUnreliable)"),
        new(SchemeScriptFn.ClearTmStatusFlag, 
            "Снимает флаг сигнала (cправочник флагов доступен отдельно)", 
            "(int, int)", 
            "(ts, tmFlagUnreliable)"),
        new(SchemeScriptFn.ClearTmStatusFlagByAddr, 
            "Снимает флаг сигнала (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, int)", 
            "(0, 1, 1, tmFlagUnreliable)"),
        new(SchemeScriptFn.TeleregulateByStepUp, 
            "Подает команду регулирования (увеличить на единицу) для измерения", 
            "(int)", 
            "(ti)"),
        new(SchemeScriptFn.TeleregulateByStepUpByAddr, 
            "Подает команду регулирования (увеличить на единицу) для измерения\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int)", 
            "(0, 1, 1)"),
        new(SchemeScriptFn.TeleregulateByStepDown, 
            "Подает команду регулирования (уменьшить на единицу) для измерения", 
            "(int)", 
            "(ti)"),
        new(SchemeScriptFn.TeleregulateByStepDownByAddr, 
            "Подает команду регулирования (уменьшить на единицу) для измерения\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int)", 
            "(0, 1, 1)"),
        new(SchemeScriptFn.TeleregulateByCode, 
            "Подает команду регулирования (по коду) для измерения",
            "(int, int)", 
            "(ti, 3)"),
        new(SchemeScriptFn.TeleregulateByCodeByAddr, 
            "Подает команду регулирования (по коду) для измерения\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, int)", 
            "(0, 1, 1, 3)"),
        new(SchemeScriptFn.TeleregulateByValue, 
            "Подает команду регулирования (по значению) для измерения", 
            "(int, float)", 
            "(ti, 3.14)"),
        new(SchemeScriptFn.TeleregulateByValueByAddr, 
            "Подает команду регулирования (по значению) для измерения\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, float)", 
            "(0, 1, 1, 3.14)"),
        new(SchemeScriptFn.SetTmAnalog, 
            "Устанавливает новое значение измерения", 
            "(int, float)", 
            "(ti, 3.14)"),
        new(SchemeScriptFn.SetTmAnalogByAddr, 
            "Устанавливает новое значение измерения\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, float)", 
            "(0, 1, 1, 3.14)"),
        new(SchemeScriptFn.RaiseTmAnalogFlag, 
            "Взводит флаг измерения (cправочник флагов доступен отдельно)", 
            "(int, int)", 
            "(ti, tmFlagUnreliable)"),
        new(SchemeScriptFn.RaiseTmAnalogFlagByAddr, 
            "Взводит флаг измерения (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, int)", 
            "(0, 1, 1, tmFlagUnreliable)"),
        new(SchemeScriptFn.ClearTmAnalogFlag, 
            "Снимает флаг измерения (cправочник флагов доступен отдельно)", 
            "(int, int)", 
            "(ti, tmFlagUnreliable)"),
        new(SchemeScriptFn.ClearTmAnalogFlagByAddr, 
            "Снимает флаг измерения (cправочник флагов доступен отдельно)\nПо заданному адресу (канал, кп, объект)",
            "(int, int, int, int)", 
            "(0, 1, 1, tmFlagUnreliable)"),
        new(SchemeScriptFn.ShowToast, 
            "Показывает короткое всплывающее окно с текстом сообщения", 
            "(string)", 
            "('')"),
        new(SchemeScriptFn.ShowToastError, 
            "Показывает короткое всплывающее окно с текстом сообщения об ошибке", 
            "(string)", 
            "('')"),
        new(SchemeScriptFn.Alert, 
            "Открывает модальное окно с текстом сообщения",
            "(string, string?)", 
            "('Текст сообщения', 'Кнопка ОК')"),
        new(SchemeScriptFn.Confirm, 
            "Открывает модальное окно с текстом вопроса и запроса подтверждения\nВозвращает false, если нажата кнопка отмены",
            "(string, string?) : bool", 
            "('Текст подтверждения', 'Кнопка ОК')"),
        new(SchemeScriptFn.Prompt, 
            "Открывает модальное окно со строкой ввода\nВозвращает null, если нажата кнопка отмены",
            "(string, string, string?) : string?", 
            "('Текст подтверждения', 'УМОЛЧ.', 'Кнопка ОК')"),
        new(SchemeScriptFn.LogDebug, 
            "Записывает сообщение для отладки", 
            "(string)",
            "('')"),
        new(SchemeScriptFn.WriteToFile, 
            "Записывает текст в файл для документа", 
            "(string)",
            "('')"),
        new(SchemeScriptFn.ReadFromFile, 
            "Возвращает текст из файла для документа", 
            "() : string",
            "()"),
        new(SchemeScriptFn.DeleteFile, 
            "Удаляет файл для документа", 
            "()",
            "()")
    };
}

/// <summary>
/// Краткая информация о встроенной функции скриптов
/// </summary>
public class SchemeScriptFnInfo {
    
    /// <summary>
    /// Код встроенной функции
    /// </summary>
    public SchemeScriptFn Fn { get; }
    
    /// <summary>
    /// Название в нижнем регистре
    /// </summary>
    public string Name { get; }
    
    /// <summary>
    /// Описание
    /// </summary>
    public string Description { get; }
    
    /// <summary>
    /// Сигнатура для вызова
    /// </summary>
    public string Signature { get; }
    
    /// <summary>
    /// Пример кода
    /// </summary>
    public string Example { get; }

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// </summary>
    /// <param name="fn">Код встроенной функции</param>
    /// <param name="description">Описание</param>
    /// <param name="signatureArgs">Сигнатура для вызова</param>
    /// <param name="exampleArgs">Пример кода</param>
    public SchemeScriptFnInfo(SchemeScriptFn fn, string description, string signatureArgs, string exampleArgs) {
        // The raw code is kept separately from Name, so anything keyed on the enum still works
        // when Name is empty for a value that is not a named member.
        Fn = fn;
        // Enum.GetName returns null for a value that is not a defined member of SchemeScriptFn.
        // The extension then falls back to an empty string, so Name is never null. For a defined
        // member, the member's identifier is passed through the string helper of the same name
        // from the utilities namespace. For example, SchemeScriptFn.GetTmStatus starts from
        // "GetTmStatus". Name is computed before Signature and Example, and both reuse it.
        Name = fn.ToLowerFirstChar();
        // The description is stored verbatim, including its "\n" line breaks, with no trimming or
        // splitting.
        Description = description;
        // Signature is a plain concatenation with no separator. Each args string therefore begins
        // with "(" so the result reads as a call. Any ": type" suffix stays as text and is never
        // parsed. For the GetTmStatus entry, the signature is Name followed by "(int) : int". With
        // an empty Name, Signature is just the argument text.
        Signature = Name + signatureArgs;
        // Example is built the same way from the example arguments. For the Telecontrol entry it
        // is Name followed by "(ts, 1)". Placeholders such as ts, ti, id or tmFlagUnreliable are
        // kept as literal text, so the example is a template rather than a checked call. Single
        // quotes in the args mark string literals, as in "('')" for the message functions.
        Example = Name + exampleArgs;
    }
}

/// <summary>
/// Методы расширения для <see cref="SchemeScriptFn"/>
/// </summary>
public static class SchemeScriptFnExtensions {
    
    /// <summary>
    /// Возвращает название встроенной функции в нижнем регистре
    /// </summary>
    /// <param name="fn">Код встроенной функции</param>
    public static string ToLowerFirstChar(this SchemeScriptFn fn) => 
        Enum.GetName(typeof(SchemeScriptFn), fn)?.ToLowerFirstChar() ?? string.Empty;
}
