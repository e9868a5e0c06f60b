using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// Справочник флагов для телеметрии доступный скриптам
/// </summary>
public static class SchemeScriptTmFlags {
    
    /// <summary>
    /// Список флагов, для которых существует краткое описание
    /// </summary>
    public static readonly SchemeScriptTmFlagInfo[] KnownFlags = {
        new(SchemeScriptTmFlag.TmFlagUnreliable, TmFlags.Unreliable, 
            "Неактуальное значение (NT)"),
        new(SchemeScriptTmFlag.TmFlagInvalid, TmFlags.Invalid, 
            "Недействительное значение (IV)"),
        new(SchemeScriptTmFlag.TmFlagAbnormal, TmFlags.Abnormal, 
            "Несоответствие нормальному режиму"),
        new(SchemeScriptTmFlag.TmFlagManuallyBlocked, TmFlags.ManuallyBlocked, 
            "Заблокировано оператором"),
        new(SchemeScriptTmFlag.TmFlagManuallySet, TmFlags.ManuallySet, 
            "Установлено вручную"),
        new(SchemeScriptTmFlag.TmFlagLevel1, TmFlags.LevelA, 
            "Активна уставка ОС  / Взведён флаг 1"),
        new(SchemeScriptTmFlag.TmFlagLevel2, TmFlags.LevelB, 
            "Активна уставка ПС2 / Взведён флаг 2"),
        new(SchemeScriptTmFlag.TmFlagLevel3, TmFlags.LevelC, 
            "Активна уставка ПС1 / Взведён флаг 3"),
        new(SchemeScriptTmFlag.TmFlagLevel4, TmFlags.LevelD, 
            "Активна уставка АС  / Взведён флаг 4"),
        new(SchemeScriptTmFlag.TmFlagUnacked, TmFlags.Unacked, 
            "Неквитирован")
    };
}

/// <summary>
/// Краткая информация об одном флаге для телеметрии
/// </summary>
public class SchemeScriptTmFlagInfo {
    
    /// <summary>
    /// Код флага
    /// </summary>
    public SchemeScriptTmFlag Flag { get; }
    
    /// <summary>
    /// Код флага в телеметрии
    /// </summary>
    public TmFlags TmFlag { get; }
    
    /// <summary>
    /// Название в нижнем регистре
    /// </summary>
    public string Name { get; }
    
    /// <summary>
    /// Описание
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Инициализирует новый экземпляр класса
    /// </summary>
    /// <param name="flag">Код флага</param>
    /// <param name="tmFlag">Код флага телеметрии</param>
    /// <param name="description">Описание</param>
    public SchemeScriptTmFlagInfo(SchemeScriptTmFlag flag, TmFlags tmFlag, string description) {
        // Only the numbered lines can take comments, so the flag table is described here.
        // KnownFlags links each script-side flag code to a real TmFlags value. Level1 through
        // Level4 map to LevelA through LevelD in that order. Reordering entries does not change
        // this mapping, because each entry names both values itself.
        Flag = flag;
        TmFlag = tmFlag;
        // The name is the enum member name with its first letter lowered, for example
        // TmFlagUnreliable becomes "tmFlagUnreliable". This matches the identifier used in the
        // function examples such as "(ts, tmFlagUnreliable)".
        Name = flag.ToLowerFirstChar();
        Description = description;
    }
}

/// <summary>
/// Методы расширения для <see cref="SchemeScriptTmFlag"/>
/// </summary>
public static class SchemeScriptTmFlagExtensions {
    
    /// <summary>
    /// Возвращает название флага телеметрии в нижнем регистре
    /// </summary>
    /// <param name="flag">Код флага</param>
    public static string ToLowerFirstChar(this SchemeScriptTmFlag flag) => 
        Enum.GetName(typeof(SchemeScriptTmFlag), flag)?.ToLowerFirstChar() ?? string.Empty;
}
