/*
 * Catalogue of the host functions scripts can call, each with a user-facing description, a
 * signature and an example for display. Each entry's Name comes from the same ToLowerFirstChar the
 * engine uses when it registers callbacks, so the shown names match what a script calls. The
 * engine does not read this list; it registers its callbacks with its own SetValue chain, so a new
 * function needs both an entry here and a registration there, with matching argument types.
 */
namespace Belbeno.Oik.Modules.Documents.Models;

public static class ExcelScriptFunctions
{
    /// <summary>
    /// Entries are grouped by comment heading; flag-taking functions list their flag argument as
    /// int because scripts pass the numeric flag globals defined from ExcelScriptTmFlags.
    /// </summary>
    public static readonly ExcelScriptFnInfo[] KnownFunctions =
    [
        // Properties
        new(ExcelScriptFn.SetCellProperty, "Устанавливает значения свойства для ячейки с заданным адресом\nСправочник свойств доступен отдельно", "(string, string, string)", "(id, '', '')"),
        new(ExcelScriptFn.GetCellProperty, "Возвращает значения свойства для ячейки с заданным адресом\nСправочник свойств доступен отдельно", "(string, string) : string", "(id, '', '')"),
        new(ExcelScriptFn.ClearCellsValues, "Очищает значения заданного диапазона ячеек (от верхней левой до нижней правой)", "(string, string)", "('A1', 'D10')"),
        new(ExcelScriptFn.ClearCellsFormatting, "Очищает форматирование заданного диапазона ячеек (от верхней левой до нижней правой)", "(string, string)", "('A1', 'D10')"),
        new(ExcelScriptFn.GetLastUsedRow, "Возвращает индекс последней заполненной строки", "() : int", "()"),

        // TM
        new(ExcelScriptFn.InitTmStatus, "Инициализирует сигнал с заданным адресом (канал, кп, объект)\nРезультат используется для дальнейшего вызова ТМ-функций", "(int, int, int) : int", "(ch, rtu, obj)"),
        new(ExcelScriptFn.InitTmAnalog, "Инициализирует измерение с заданным адресом (канал, кп, объект)\nРезультат используется для дальнейшего вызова ТМ-функций", "(int, int, int) : int", "(ch, rtu, obj)"),
        new(ExcelScriptFn.GetTmStatus, "Возвращает состояние сигнала (0 - откл, 1 - вкл)", "(int) : int", "(ts)"),
        new(ExcelScriptFn.IsTmStatusOn, "Возвращает, является ли сигнал включенным", "(int) : bool", "(ts)"),
        new(ExcelScriptFn.IsTmStatusFlagRaised, "Возвращает, взведён ли флаг сигнала\nСправочник флагов доступен отдельно", "(int, int) : bool", "(ts, 1)"),
        new(ExcelScriptFn.GetTmAnalog, "Возвращает значение измерения", "(int) : float", "(ti)"),
        new(ExcelScriptFn.GetTmAnalogValueString, "Возвращает значение измерения в текстовом виде с учетом кол-ва знаков после запятой", "(int) : string", "(ti)"),
        new(ExcelScriptFn.IsTmAnalogFlagRaised, "Возвращает, взведен ли флаг измерения\nСправочник флагов доступен отдельно", "(int, int) : bool", "(ti, 1)"),

        // Misc
        new(ExcelScriptFn.LogDebug, "Выводит сообщение для отладки", "(string)", "('')"),

        // File
        new(ExcelScriptFn.WriteToFile, "Записывает текст в файл для документа", "(string)", "('')"),
        new(ExcelScriptFn.ReadFromFile, "Возвращает текст из файла для документа", "() : string", "()"),
        new(ExcelScriptFn.DeleteFile, "Удаляет файл для документа", "()", "()"),

        // Overrides
        new(ExcelScriptFn.OverrideUpdateInterval, "Устанавливает интервал для обновления телеметрии в документа (в миллисекундах)", "(int)", "(1000)"),
        new(ExcelScriptFn.OverrideTickInterval, "Устанавливает интервал для вызова циклического обновления скрипта (в миллисекундах)", "(int)", "(1000)"),
    ];
}

/// <summary>
/// Display record for one script function, with Signature and Example built by prefixing the script
/// name, e.g. the GetTmAnalog name followed by "(int) : float".
/// </summary>
public class ExcelScriptFnInfo
{
    public ExcelScriptFn Fn { get; }
    public string Name { get; }
    public string Description { get; }
    public string Signature { get; }
    public string Example { get; }

    /// <summary>
    /// The argument texts are appended with no separator, so they must begin with the opening
    /// parenthesis.
    /// </summary>
    public ExcelScriptFnInfo(ExcelScriptFn fn, string description, string signatureArgs, string exampleArgs)
    {
        Fn = fn;
        Name = fn.ToLowerFirstChar();
        Description = description;

        Signature = Name + signatureArgs;
        Example = Name + exampleArgs;
    }
}
