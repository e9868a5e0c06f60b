/*
 * Pairs each script-facing flag name with the TmFlags value it stands for and a user-facing
 * description. The engine defines every entry's Name as a global holding the flag's integer value,
 * so a script passes that global as the flag argument of isTmStatusFlagRaised or
 * isTmAnalogFlagRaised. Adding an entry here makes a new global automatically, with no change to
 * the engine's code.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Models;

public static class ExcelScriptTmFlags
{
    public static readonly ExcelScriptTmFlagInfo[] KnownFlags =
    [
        new(ExcelScriptTmFlag.TmFlagUnreliable, TmFlags.Unreliable, "Неактуальное значение (NT)"),
        new(ExcelScriptTmFlag.TmFlagInvalid, TmFlags.Invalid, "Недействительное значение (IV)"),
        new(ExcelScriptTmFlag.TmFlagAbnormal, TmFlags.Abnormal, "Несоответствие нормальному режиму"),
        new(ExcelScriptTmFlag.TmFlagManuallyBlocked, TmFlags.ManuallyBlocked, "Заблокировано оператором"),
        new(ExcelScriptTmFlag.TmFlagManuallySet, TmFlags.ManuallySet, "Установлено вручную"),
        new(ExcelScriptTmFlag.TmFlagLevel1, TmFlags.Level1, "Активна уставка ОС  / Взведён флаг 1"),
        new(ExcelScriptTmFlag.TmFlagLevel2, TmFlags.Level2, "Активна уставка ПС2 / Взведён флаг 2"),
        new(ExcelScriptTmFlag.TmFlagLevel3, TmFlags.Level3, "Активна уставка ПС1 / Взведён флаг 3"),
        new(ExcelScriptTmFlag.TmFlagLevel4, TmFlags.Level4, "Активна уставка АС  / Взведён флаг 4"),
        new(ExcelScriptTmFlag.TmFlagUnacked, TmFlags.Unacked, "Неквитирован"),
    ];
}
/// <summary>
/// Name is derived from Flag, while TmFlag is the value the script global actually holds.
/// </summary>
public class ExcelScriptTmFlagInfo
{
    public ExcelScriptTmFlag Flag { get; }
    public TmFlags TmFlag { get; }
    public string Name { get; }
    public string Description { get; }

    public ExcelScriptTmFlagInfo(ExcelScriptTmFlag flag, TmFlags tmFlag, string description)
    {
        Flag = flag;
        TmFlag = tmFlag;
        Name = flag.ToLowerFirstChar();
        Description = description;
    }
}
