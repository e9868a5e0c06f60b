/*
 * Lists the kinds of binding a scheme object can have, as numbers stored with the binding. The
 * numbers 0 to 41 carry Russian captions in [Description], which EnumExtensions.GetDescription
 * returns; the kinds from 100 up have no captions, so it returns their names. The block at the end
 * adds further names for existing numbers, so several names share one value, and ToString of such
 * a value may give any of them.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Тип привязки объекта схемы (oik_sch_bindings.binding_type). Значения 0..41 - как в АРМ и
    /// службе журнала; типы более поздних версий клиента идут со 100. Undefined - синоним None.
    /// </summary>
    public enum TobBindingType
    {
        /// <summary>
        /// None lies outside both numbered ranges and marks the absence of a binding; Undefined has
        /// the same value, so comparing with either gives the same result.
        /// </summary>
        None = -1,
        Undefined = None,
        /// <summary>
        /// Zero is the enum's default, so a TobBinding whose BindingType was never set reads as
        /// DeprecatedTmTag, not None.
        /// </summary>
        [Description("УСТАРЕЛО")]
        DeprecatedTmTag = 0,
        [Description("ТЕХ данные")]
        TechParam = 1,
        [Description("ТЕХ документ")]
        DocumentTech = 2,
        [Description("ОБР документ")]
        DocumentOperLock = 3,
        [Description("Осн. сигнал")]
        MainTmStatus = 4,
        [Description("Осн. измерение")]
        MainTmAnalog = 5,
        [Description("Ссылка на элемент")]
        ParentTob = 6,
        /// <summary>
        /// TobBinding.IsOperLock tests this value, IsGroundOperLock tests 19 and IsEmergencyDelock
        /// tests 16. Since values are stored as numbers, renumbering any member changes what stored
        /// bindings mean.
        /// </summary>
        [Description("ОБР")]
        TmOperLock = 7,
        [Description("ИЗМ")]
        TmMeasurement = 8,
        [Description("ОМП")]
        TmDamageLocation = 9,
        [Description("ТЕХ")]
        TmTechParam = 10,
        [Description("РЗА")]
        TmRelayProtection = 11,
        [Description("РЕЖ")]
        TmRegime = 12,
        [Description("РЗА документ")]
        DocumentRelayProtection = 13,
        [Description("Документ - контекстное меню")]
        DocumentForContextMenu = 14,
        [Description("Документ - левая кнопка (в текущей вкладке)")]
        DocumentForClickThisTab = 15,
        [Description("ДЕБЛОК")]
        TmEmergencyDelock = 16,
        [Description("Запуск программы - контекстное меню")]
        ProcessForContextMenu = 17,
        [Description("Запуск программы - левая кнопка мыши")]
        ProcessForClick = 18,
        [Description("ПЗ ОБР")]
        TmGroundOperLock = 19,
        [Description("ПЗ ОБР документ")]
        DocumentGroundOperLock = 20,
        [Description("Документ - левая кнопка (в новой вкладке)")]
        DocumentForClickNewTab = 21,
        [Description("Документ - левая кнопка (во всплывающем окне)")]
        DocumentForClickOverview = 22,
        [Description("Переход на другой элемент")]
        Hyperlink = 23,
        [Description("Вызов функции дорасчета - контекстное меню")]
        CalcScriptForContextMenu = 24,
        [Description("Вызов функции дорасчета - левая кнопка мыши")]
        CalcScriptForClick = 25,
        [Description("Осн. интегральное измерение")]
        MainTmAccum = 26,
        [Description("Документ - левая кнопка (в уникальной вкладке)")]
        DocumentForClickUniqueTab = 27,
        [Description("Видео - контекстное меню")]
        VideoForContextMenu = 28,
        [Description("Видео - левая кнопка мыши")]
        VideoForClick = 29,
        [Description("Видео - окно К.А.")]
        VideoForTmTagWindow = 30,
        [Description("Пользовательский список")]
        TmTagList = 31,
        [Description("Метка на карте - контекстное меню")]
        MapPlacemarkForContextMenu = 32,
        [Description("Метка на карте - левая кнопка мыши")]
        MapPlacemarkForClick = 33,
        [Description("Телепараметр - окно К.А.")]
        TmForTmTagWindow = 34,
        [Description("ТЕХ данные - окно К.А.")]
        TechParamForTmTagWindow = 35,
        [Description("Документ - окно К.А.")]
        DocumentForTmTagWindow = 36,
        [Description("Запуск программы - окно К.А.")]
        ProcessForTmTagWindow = 37,
        [Description("Вызов функции дорасчета - окно К.А.")]
        CalcScriptForTmTagWindow = 38,
        [Description("Метка на карте - окно К.А.")]
        MapPlacemarkForTmTagWindow = 39,
        [Description("Телепараметр - кнопка в окне К.А.")]
        TmForTmTagWindowButton = 40,
        /// <summary>
        /// The numbering stops at 41 and resumes at 100, so 42 to 99 have no name. Such a stored
        /// number still casts, but GetDescription and ToString return the bare number, for example
        /// "42".
        /// </summary>
        [Description("Вызов функции дорасчета (ТУ) - окно К.А.")]
        CalcScriptTelecontrolForTmTagWindow = 41,
        /// <summary>
        /// From here on each member has an explicit value, so inserting one in the middle cannot
        /// shift the others. None of them has a caption, so GetDescription of Tm returns "Tm".
        /// </summary>
        Accum = 100,
        ActiveZone = 101,
        AdcuNormalState = 102,
        Affair = 103,
        Analog = 104,
        CalcScript = 105,
        DitDevice = 106,
        DocCommon = 107,
        DocTu = 108,
        Document = 109,
        DocumentId = 110,
        ExternalJScript = 111,
        ExternalJScriptCustomHost = 112,
        ExternalJScriptMagicBrackets = 113,
        ExtraDictionary = 114,
        ExtraDocument = 115,
        ExtraJournal = 116,
        ExtraNameValue = 117,
        ExtraReport = 118,
        ExtraScheme = 119,
        ExtraSchemeNoZoom = 120,
        ExtraSchemeZoom = 121,
        ExtraTag = 122,
        ExtraTmCmdEarthSwitch = 123,
        ExtraTmCmdGroup = 124,
        ExtraTmCmdNav = 125,
        ExtraTmCommand = 126,
        ExtraTmConfirmationControl = 127,
        ExtraTmState = 128,
        ExtraTmState3 = 129,
        ExtraTmTagList = 130,
        ExtraTmTrafficLightState = 131,
        ExtraWebReport = 132,
        Facility = 133,
        InvokeScriptFunction = 134,
        JScript = 135,
        Line = 136,
        MapPlacemark = 137,
        MapPlacemarkCircle = 138,
        MapPlacemarkVoronoy = 139,
        MasterDispatchState = 140,
        MeasuringInstrument = 141,
        NeboDocument = 142,
        NeboDocumentInNewTab = 143,
        NeboDocumentWithGlobalDocId = 144,
        OpenDocumentInOverviewBrowser = 145,
        OpenHyperlink = 146,
        OpenMapPlacemark = 147,
        OpenProcess = 148,
        OpenVideo = 149,
        OperLockDocument = 150,
        PowerUnit = 151,
        Process = 152,
        ProcessArguments = 153,
        ProcessTemplated = 154,
        ProtectiveDoc = 155,
        SchemeModusAccumulatorMeasurement = 156,
        SchemeModusMeasurement = 157,
        SchemeModusStatus = 158,
        SchemeOrCard = 159,
        SchemeOverview = 160,
        SchemeOverviewWithPsrRef = 161,
        SchemeProcess = 162,
        SchemeProcessScript = 163,
        Script = 164,
        SideTag = 165,
        SideTmTag = 166,
        SpecialExecutiveDoc = 167,
        Status = 168,
        String = 169,
        TaskForAdmission = 170,
        TechInfo = 171,
        TelemetryParam = 172,
        TiQuality = 173,
        Tii = 174,
        Tit = 175,
        Tm = 176,
        TmTag = 177,
        Tts = 178,
        TuObject = 179,
        UndefinedTmAnalog = 180,
        UndefinedTmStatus = 181,
        VideoCameraUrl = 182,
        VideoHls = 183,
        VideoRtsp = 184,
        VideoUri = 185,
        VideoViewer = 186,
        VideoVlc = 187,
        VtagStatus = 188,
        /// <summary>
        /// VtagValueId is the last numbered kind, so a new kind needs a value not already taken,
        /// such as 190, to avoid becoming an alias by accident.
        /// </summary>
        VtagValueId = 189,
        // Names of another generation used by the scheme module (021), as aliases of the current kinds
        Measurement = TmMeasurement,
        /// <summary>
        /// Each name in this block equals an existing value: Measurement and TmMeasurement are both
        /// 8, and DamageLocation and TmDamageLocation are both 9. A switch cannot list two names of
        /// one value as separate case labels, because C# rejects duplicate cases.
        /// </summary>
        DamageLocation = TmDamageLocation,
        /// <summary>
        /// HighVoltageRelay and tuType both equal TechParam, so value 1 has three names. The
        /// caption "ТЕХ данные" is found only when the name looked up is TechParam, because the
        /// aliases carry none.
        /// </summary>
        HighVoltageRelay = TechParam,
        LowVoltageRelay = DocumentTech,
        EquipmentState = TmTechParam,
        AutoResublyStatus = TmRelayProtection,
        RelayTripStatus = DocumentRelayProtection,
        AutomaticsRegime = TmRegime,
        SchemeHyperlink = Hyperlink,
        /// <summary>
        /// These names are lower-case as written. Enum.Parse is case-sensitive by default, so
        /// "parent" gives 15 but "Parent" fails.
        /// </summary>
        parent = DocumentForClickThisTab,
        worksheet = DocumentForClickNewTab,
        procedure = DocumentForClickOverview,
        SchemeForClick = DocumentForClickUniqueTab,
        /// <summary>
        /// process equals ProcessForClick, 18, not Process, 152.
        /// </summary>
        process = ProcessForClick,
        SchemeScriptNew = CalcScriptForClick,
        tuType = TechParam,
    }
}
