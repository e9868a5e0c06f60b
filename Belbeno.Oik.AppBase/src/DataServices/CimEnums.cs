/*
 * Declares enum codes for CIM data: the kinds of binding that attach to an element, class
 * categories, scheme levels and a telemetry role. Nothing here holds logic. The numeric values are
 * what gets compared and stored, and the Description strings give display labels. The last members
 * of CimBindingType are aliases that reuse existing values, so one binding kind can carry several
 * names.
 */
namespace AppBaseNs.DataServices
{
    public enum CimBindingType
    {
        /// <summary>
        /// -1 lies below every labelled kind (0 to 27), so it can mark no binding; an unset field
        /// still holds 0, which is DeprecatedTmTag, not None.
        /// </summary>
        None = -1,
        [System.ComponentModel.Description("УСТАРЕЛО")]
        DeprecatedTmTag = 0,
        [System.ComponentModel.Description("ТЕХ данные")]
        TechParam = 1,
        [System.ComponentModel.Description("ТЕХ документ")]
        DocumentTech = 2,
        [System.ComponentModel.Description("ОБР документ")]
        DocumentOperLock = 3,
        [System.ComponentModel.Description("Осн. сигнал")]
        MainTmStatus = 4,
        [System.ComponentModel.Description("Осн. измерение")]
        MainTmAnalog = 5,
        [System.ComponentModel.Description("Ссылка на элемент")]
        ParentTob = 6,
        [System.ComponentModel.Description("ОБР")]
        TmOperLock = 7,
        [System.ComponentModel.Description("ИЗМ")]
        TmMeasurement = 8,
        [System.ComponentModel.Description("ОМП")]
        TmDamageLocation = 9,
        [System.ComponentModel.Description("ТЕХ")]
        TmTechParam = 10,
        [System.ComponentModel.Description("РЗА")]
        TmRelayProtection = 11,
        [System.ComponentModel.Description("РЕЖ")]
        TmRegime = 12,
        [System.ComponentModel.Description("РЗА документ")]
        DocumentRelayProtection = 13,
        [System.ComponentModel.Description("Документ - контекстное меню")]
        DocumentForContextMenu = 14,
        [System.ComponentModel.Description("Документ - левая кнопка (в текущей вкладке)")]
        DocumentForClickThisTab = 15,
        [System.ComponentModel.Description("ДЕБЛОК")]
        TmEmergencyDelock = 16,
        [System.ComponentModel.Description("Запуск программы - контекстное меню")]
        ProcessForContextMenu = 17,
        [System.ComponentModel.Description("Запуск программы - левая кнопка мыши")]
        ProcessForClick = 18,
        [System.ComponentModel.Description("ПЗ ОБР")]
        TmGroundOperLock = 19,
        [System.ComponentModel.Description("ПЗ ОБР документ")]
        DocumentGroundOperLock = 20,
        [System.ComponentModel.Description("Документ - левая кнопка (в новой вкладке)")]
        DocumentForClickNewTab = 21,
        [System.ComponentModel.Description("Документ - левая кнопка (во всплывающем окне)")]
        DocumentForClickOverview = 22,
        [System.ComponentModel.Description("Переход на другой элемент")]
        Hyperlink = 23,
        [System.ComponentModel.Description("Вызов функции дорасчета - контекстное меню")]
        CalcScriptForContextMenu = 24,
        [System.ComponentModel.Description("Вызов функции дорасчета - левая кнопка мыши")]
        CalcScriptForClick = 25,
        [System.ComponentModel.Description("Осн. интегральное измерение")]
        MainTmAccum = 26,
        [System.ComponentModel.Description("Документ - левая кнопка (в уникальной вкладке)")]
        DocumentForClickUniqueTab = 27,
        // Names of another generation used by the scheme module (021), as aliases of the current kinds
        Main = MainTmStatus,
        /// <summary>
        /// Each alias equals its target's value and has no Description. A switch cannot list both
        /// an alias and its target as cases, and the name ToString returns for a shared value is
        /// not fixed, so compare and store numbers, not names.
        /// </summary>
        Sd = TmOperLock,
        SdSnapshot = TmGroundOperLock,
        SdscCollect = TmEmergencyDelock,
        AnalogString = MainTmAnalog,
        Main2 = MainTmAccum,
        OpenCimLink = Hyperlink,
        DocumentForClick = DocumentForClickThisTab,
        PamDocumentForClick = DocumentForClickNewTab,
        RastrDocumentForClick = DocumentForClickOverview,
        IdsDocumentForClick = DocumentForClickUniqueTab,
        ScriptForClick = CalcScriptForClick,
        RtpValue = TechParam,
        Telemeasurement = TmMeasurement,
        /// <summary>
        /// TmAccum takes 9, which is TmDamageLocation, while Main2 takes 26, which is MainTmAccum;
        /// Protection below takes 10, which is TmTechParam, not 11.
        /// </summary>
        TmAccum = TmDamageLocation,
        /// <summary>
        /// TlEkaRARE is, like RtpValue, an alias of TechParam (1).
        /// </summary>
        TlEkaRARE = TechParam,
        TlEkaOldSara = DocumentTech,
        Protection = TmTechParam,
        RelayProtection = TmRelayProtection,
        RelayProtectionRssPart = DocumentRelayProtection,
        Regime = TmRegime
    }

    /// <summary>
    /// Values jump from 4 to 10, so the codes are not contiguous; Unknown is 0, the value of an
    /// unset field.
    /// </summary>
    public enum CimClassCategoryId
    {
        Unknown = 0,
        OtherEquipment = 1,
        ConductingEquipment = 2,
        AuxiliaryEquipment = 3,
        ProtectionEquipment = 4,
        EquipmentContainer = 10,
        AnalogGroupsContainer = 11
    }

    public enum CimSchemeLevel
    {
        None = 0,
        Substation = 1,
        SubstationPart = 2,
        Level3 = 3
    }

    /// <summary>
    /// Only 100 is named, so an unset field (0) has no name here and ToString gives "0".
    /// </summary>
    public enum CimTmRole
    {
        MainTmStatus = 100
    }
}
