/*
 * Maps each flag identifier that scripts can use to the TmFlags value it stands for, with a
 * description for the help text. SchemeScriptTmFlagInfo takes the script spelling from the
 * SchemeScriptTmFlag member through its ToLowerFirstChar extension, while TmFlag carries the
 * telemetry flag itself. The numbered levels map to letters: TmFlagLevel1 through TmFlagLevel4
 * correspond to TmFlags.LevelA through LevelD.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Известные флаги измерений / сигналов доступные для выполнения скриптами схемы</summary>
    public static class SchemeScriptTmFlags
    {
        /// <summary>
        /// Для вывода в справке</summary>
        public static readonly SchemeScriptTmFlagInfo[] KnownFlags =
        {
            new (SchemeScriptTmFlag.TmFlagUnreliable, TmFlags.Unreliable, "Неактуальное значение (NT)"),
            new (SchemeScriptTmFlag.TmFlagInvalid, TmFlags.Invalid, "Недействительное значение (IV)"),
            new (SchemeScriptTmFlag.TmFlagAbnormal, TmFlags.Abnormal, "Несоответствие нормальному режиму"),
            new (SchemeScriptTmFlag.TmFlagManuallyBlocked, TmFlags.ManuallyBlocked, "Заблокировано оператором"),
            new (SchemeScriptTmFlag.TmFlagManuallySet, TmFlags.ManuallySet, "Установлено вручную"),
            new (SchemeScriptTmFlag.TmFlagLevel1, TmFlags.LevelA, "Активна уставка ОС  / Взведён флаг 1"),
            new (SchemeScriptTmFlag.TmFlagLevel2, TmFlags.LevelB, "Активна уставка ПС2 / Взведён флаг 2"),
            new (SchemeScriptTmFlag.TmFlagLevel3, TmFlags.LevelC, "Активна уставка ПС1 / Взведён флаг 3"),
            new (SchemeScriptTmFlag.TmFlagLevel4, TmFlags.LevelD, "Активна уставка АС  / Взведён флаг 4"),
            new (SchemeScriptTmFlag.TmFlagUnacked, TmFlags.Unacked, "Неквитирован")
        };
    }

    /// <summary>
    /// One table row. All four properties are get-only and set in the constructor.
    /// </summary>
    public class SchemeScriptTmFlagInfo
    {
        /// <summary>
        /// Идентификатор для скриптов схемы</summary>
        public SchemeScriptTmFlag Flag { get; }
        /// <summary>
        /// Флаг для фильтрации</summary>
        public TmFlags TmFlag { get; }
        /// <summary>
        /// Для вызова в скриптах схемы</summary>
        public string Name { get; }
        /// <summary>
        /// Stored verbatim; the level entries hold two alternative readings separated by a slash.
        /// </summary>
        public string Description { get; }

        public SchemeScriptTmFlagInfo(SchemeScriptTmFlag flag, TmFlags tmFlag, string description)
        {
            Flag = flag;
            TmFlag = tmFlag;
            // Name is empty when flag is not a defined SchemeScriptTmFlag member, because
            // Enum.GetName then returns null.
            Name = flag.ToLowerFirstChar();
            Description = description;
        }
    }
}
