using System.ComponentModel;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// Тип привязки ТОБ и ТМ
/// </summary>
public enum TobBindingType
{
    #region Общие
    /// <summary>
    /// None
    /// </summary>
    None = -1,

    /// <summary>
    /// [Устарело]
    /// </summary>
    [Description("УСТАРЕЛО")]
    DeprecatedTmTag = 0x00,

    #endregion

    #region Телепараметры

    /// <summary>
    /// ОБР
    /// </summary>
    [Description("ОБР")]
    TmOperLock = 0x07,

    /// <summary>
    /// ИЗМ
    /// </summary>
    [Description("ИЗМ")]
    TmMeasurement = 0x08,

    /// <summary>
    /// ОМП
    /// </summary>
    [Description("ОМП")]
    TmDamageLocation = 0x09,

    /// <summary>
    /// ТЕХ
    /// </summary>
    [Description("ТЕХ")]
    TmTechParam = 0x0A,

    /// <summary>
    /// РЗА
    /// </summary>
    [Description("РЗА")]
    TmRelayProtection = 0x0B,

    /// <summary>
    /// РЕЖ
    /// </summary>
    [Description("РЕЖ")]
    TmRegime = 0x0C,

    /// <summary>
    /// ДЕБЛОК
    /// </summary>
    [Description("ДЕБЛОК")]
    TmEmergencyDelock = 0x10,

    /// <summary>
    /// ПЗ ОБР
    /// </summary>
    [Description("ПЗ ОБР")]
    TmGroundOperLock = 0x13,

    #endregion

    #region Документы

    /// <summary>
    /// Документ - контекстное меню
    /// </summary>
    [Description("Документ - контекстное меню")]
    DocumentForContextMenu = 0x0E,

    /// <summary>
    /// Документ - левая кнопка (в текущей вкладке)
    /// </summary>
    [Description("Документ - левая кнопка (в текущей вкладке)")]
    DocumentForClickThisTab = 0x0F,

    /// <summary>
    /// Документ - левая кнопка (в новой вкладке)
    /// </summary>
    [Description("Документ - левая кнопка (в новой вкладке)")]
    DocumentForClickNewTab = 0x15,

    /// <summary>
    /// Документ - левая кнопка (во всплывающем окне)
    /// </summary>
    [Description("Документ - левая кнопка (во всплывающем окне)")]
    DocumentForClickOverview = 0x16,

    /// <summary>
    /// Документ - левая кнопка (в уникальной вкладке)
    /// </summary>
    [Description("Документ - левая кнопка (в уникальной вкладке)")]
    DocumentForClickUniqueTab = 0x1B,

    /// <summary>
    /// ТЕХ документ
    /// </summary>
    [Description("ТЕХ документ")]
    DocumentTech = 0x02,

    /// <summary>
    /// ОБР документ
    /// </summary>
    [Description("ОБР документ")]
    DocumentOperLock = 0x03,

    /// <summary>
    /// ПЗ ОБР документ
    /// </summary>
    [Description("ПЗ ОБР документ")]
    DocumentGroundOperLock = 0x14,

    /// <summary>
    /// РЗА документ
    /// </summary>
    [Description("РЗА документ")]
    DocumentRelayProtection = 0x0D,
    #endregion

    #region Запуск программы

    /// <summary>
    /// Запуск программы - контекстное меню
    /// </summary>
    [Description("Запуск программы - контекстное меню")]
    ProcessForContextMenu = 0x11,

    /// <summary>
    /// Запуск программы - левая кнопка мыши
    /// </summary>
    [Description("Запуск программы - левая кнопка мыши")]
    ProcessForClick = 0x12,

    #endregion

    #region Видеоданные

    /// <summary>
    /// Видео - контекстное меню
    /// </summary>
    [Description("Видео - контекстное меню")]
    VideoForContextMenu = 0x1C,

    /// <summary>
    /// Видео - левая кнопка мыши
    /// </summary>
    [Description("Видео - левая кнопка мыши")]
    VideoForClick = 0x1D,

    /// <summary>
    /// Видео - окно телепараметра
    /// </summary>
    [Description("Видео - окно телепараметра")]
    VideoForTmTag = 0x1E,

    #endregion

    #region Основные данные

    /// <summary>
    /// Осн. сигнал
    /// </summary>
    [Description("Осн. сигнал")]
    MainTmStatus = 0x04,

    /// <summary>
    /// Осн. измерение
    /// </summary>
    [Description("Осн. измерение")]
    MainTmAnalog = 0x05,

    /// <summary>
    /// Осн. интегральное измерение
    /// </summary>
    [Description("Осн. интегральное измерение")]
    MainTmAccum = 0x1A,

    #endregion

    /// <summary>
    /// ТЕХ данные
    /// </summary>
    [Description("ТЕХ данные")]
    TechParam = 0x1,

    /// <summary>
    /// Ссылка на элемент
    /// </summary>
    [Description("Ссылка на элемент")]
    ParentTob = 0x06,

    /// <summary>
    /// Переход на другой элемент
    /// </summary>
    [Description("Переход на другой элемент")]
    Hyperlink = 0x17,


    /// <summary>
    /// Вызов функции дорасчета - контекстное меню
    /// </summary>
    [Description("Вызов функции дорасчета - контекстное меню")]
    CalcScriptForContextMenu = 0x18,

    /// <summary>
    /// Вызов функции дорасчета - левая кнопка мыши
    /// </summary>
    [Description("Вызов функции дорасчета - левая кнопка мыши")]
    CalcScriptForClick = 0x19,

    /// <summary>
    /// Пользовательский список
    /// </summary>
    [Description("Пользовательский список")]
    TmTagList = 0x1F,
}
