/*
 * Holds the user-interface preferences for the scheme view, its marks and placards, drawn scheme
 * elements, spreadsheets, documents and the map, each one a settable property decorated for
 * display in a property grid. Every property carries a Display order plus a group resource key and
 * a name resource key, so a grid can place it within its localized group and label it. The
 * parameterless constructor is the only place in the class that assigns values; nothing else here
 * reads or changes them. The nested enums supply the choice lists, and each member has its own
 * resource key. A private nested static class keeps the map defaults as constants.
 */
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

#nullable enable

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Общие локальные настройки интерфейса пользователя,
/// включая схему, таблицы и прочие
/// </summary>
public class RbsComplexSettings : IPropertyGridModel
{
    #region---------------------- Common ---------------------

    /// <summary>
    /// The only member of the Common group. The constructor sets it to false, which is also the
    /// value a bool starts with. Name keys here follow the pattern class name, double underscore,
    /// property name.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Common")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSoundSuspensionDisabled")]
    public bool IsSoundSuspensionDisabled { get; set; }

    #endregion

    #region--------------- SchemeMarks ------------------------

    /// <summary>
    /// Order numbering restarts at 1 for each group key in this class. Common and SchemeMarks both
    /// begin at 1, so an Order value only has meaning next to the other entries that share its
    /// group key.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkOperLockIsVisible")]
    public bool SchemeMarkOperLockIsVisible { get; set; }

    /// <summary>
    /// The enum has Off (0) and On (1). The constructor picks Off, which is also the zero value, so
    /// a zero-initialized field and the constructor default agree.
    /// </summary>
    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkOperLockStatus")]
    public SettingsSchemeMarkOperLockStatus SchemeMarkOperLockStatus { get; set; }

    /// <summary>
    /// Defaults to true, the same as the oper-lock mark visibility above it.
    /// </summary>
    [Display(Order = 3)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkEmergencyDelockIsVisible")]
    public bool SchemeMarkEmergencyDelockIsVisible { get; set; }

    /// <summary>
    /// This is fourth by Order but first among the mark flags in the constructor. The order of
    /// those assignments has no effect, because each auto-property setter only stores its value.
    /// </summary>
    [Display(Order = 4)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkManuallySetIsVisible")]
    public bool SchemeMarkManuallySetIsVisible { get; set; }

    /// <summary>
    /// Defaults to false, unlike the manually set mark above it, which defaults to true.
    /// </summary>
    [Display(Order = 5)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkManuallyBlockedIsVisible")]
    public bool SchemeMarkManuallyBlockedIsVisible { get; set; }

    /// <summary>
    /// Defaults to false. Its analog counterpart at Order 11 has the same default.
    /// </summary>
    [Display(Order = 6)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkHasTmProviderIsVisible")]
    public bool SchemeMarkHasTmProviderIsVisible { get; set; }

    [Display(Order = 7)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkAbnormalIsVisible")]
    public bool SchemeMarkAbnormalIsVisible { get; set; }

    /// <summary>
    /// Shares Order 8 with the non-grounding flag that follows. The two entries therefore tie, and
    /// which one appears first depends on how the grid orders equal values.
    /// </summary>
    [Display(Order = 8)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkNormalOffForGroundingIsVisible")]
    public bool SchemeMarkNormalOffForGroundingIsVisible { get; set; }

    [Display(Order = 8)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkNormalOffForNonGroundingIsVisible")]
    public bool SchemeMarkNormalOffForNonGroundingIsVisible { get; set; }

    /// <summary>
    /// Order 9 continues after the two 8s, so the sequence still rises even though one number
    /// appears twice.
    /// </summary>
    [Display(Order = 9)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkUnreliableStatusIsVisible")]
    public bool SchemeMarkUnreliableStatusIsVisible { get; set; }

    [Display(Order = 10)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkAnalogManuallySetIsVisible")]
    public bool SchemeMarkAnalogManuallySetIsVisible { get; set; }

    [Display(Order = 11)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarkAnalogHasTmProviderIsVisible")]
    public bool SchemeMarkAnalogHasTmProviderIsVisible { get; set; }

    /// <summary>
    /// Typed as SettingsSchemeMarksScale, whose members carry the explicit numbers 60, 100 and 140.
    /// The default Scale100 is stored as 100, not as its position 1.
    /// </summary>
    [Display(Order = 12)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMarksScale")]
    public SettingsSchemeMarksScale SchemeMarksScale { get; set; }

    /// <summary>
    /// Defaults to BlinkingRedBackground, the member with value 1. None is 0, so a field left at
    /// zero would mean None rather than this default.
    /// </summary>
    [Display(Order = 13)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeMarks")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeUnackedStyle")]
    public SettingsSchemeUnackedStyle SchemeUnackedStyle { get; set; }

    #endregion

    #region ------------------ SchemePlacards ---------------------

    /// <summary>
    /// All five placard flags default to true in the constructor, so every placard option starts
    /// enabled.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemePlacards")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSchemeGroundIndexVisible")]
    public bool IsSchemeGroundIndexVisible { get; set; }

    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemePlacards")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSchemeGroundIndexObligatoryUnique")]
    public bool IsSchemeGroundIndexObligatoryUnique { get; set; }

    [Display(Order = 3)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemePlacards")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSchemeGroundAndGapAllowedForSwitches")]
    public bool IsSchemeGroundAndGapAllowedForSwitches { get; set; }

    [Display(Order = 4)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemePlacards")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSchemeGroundAllowedForCustomElements")]
    public bool IsSchemeGroundAllowedForCustomElements { get; set; }

    [Display(Order = 5)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemePlacards")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSchemeGroundAndGapVisibleInList")]
    public bool IsSchemeGroundAndGapVisibleInList { get; set; }

    #endregion

    #region ------------------ Scheme (Схема)---------------------

    /// <summary>
    /// Defaults to TopLeft, member 0 of SettingsSchemeStartupLocation. The other choices are Center
    /// (1) and CenterFitToWindow (2).
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeStartupLocation")]
    public SettingsSchemeStartupLocation SchemeStartupLocation { get; set; }

    /// <summary>
    /// Shares Order 2 with SchemeMaxScale so the pair sits at the same position. The defaults are
    /// 0.05 and 4.0, a span of 4.0 / 0.05 = 80 times. The properties accept any float, so keeping
    /// min below max is up to whoever sets them.
    /// </summary>
    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMinScale")]
    public float SchemeMinScale { get; set; }

    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeMaxScale")]
    public float SchemeMaxScale { get; set; }

    /// <summary>
    /// The SVG scale limits mirror the scheme limits: both use Order 3 and the same 0.05 to 4.0
    /// defaults.
    /// </summary>
    [Display(Order = 3)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SvgMinScale")]
    public float SvgMinScale { get; set; }

    [Display(Order = 3)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SvgMaxScale")]
    public float SvgMaxScale { get; set; }

    /// <summary>
    /// Defaults to ModusDefault, member 0, ahead of Arial, Roboto and ArialNarrow.
    /// </summary>
    [Display(Order = 4)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeFont")]
    public SettingsSchemeFont SchemeFont { get; set; }

    [Display(Order = 5)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__UseSchemeBoldValues")]
    public bool UseSchemeBoldValues { get; set; }

    /// <summary>
    /// Red and yellow importance share Order 6. Red defaults to Imp3 and yellow to Imp2. Because
    /// None is 0 and Imp0 is 1, those defaults are the numbers 4 and 3, so red starts one step
    /// above yellow.
    /// </summary>
    [Display(Order = 6)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__UseSchemeRedValueImportance")]
    public SettingsSchemeAnalogColorImportance UseSchemeRedValueImportance { get; set; }

    [Display(Order = 6)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__UseSchemeYellowValueImportance")]
    public SettingsSchemeAnalogColorImportance UseSchemeYellowValueImportance { get; set; }

    /// <summary>
    /// Defaults to false.
    /// </summary>
    [Display(Order = 7)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeAddTimestampToStream")]
    public bool SchemeAddTimestampToStream { get; set; }

    /// <summary>
    /// Order jumps from 7 to 11 in this group, and this flag and the backdate flag both use 11. The
    /// constructor sets this flag among the placard defaults, but its group key places it under
    /// Scheme.
    /// </summary>
    [Display(Order = 11)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsInputBreakerSwitchVisible")]
    public bool IsInputBreakerSwitchVisible { get; set; }

    [Display(Order = 11)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Scheme")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__IsSetTmTagBackdateVisible")]
    public bool IsSetTmTagBackdateVisible { get; set; }

    #endregion

    #region --------------- Scheme elements (Элементы схемы - выключатели, шины и проч.) ------------------

    /// <summary>
    /// All four breaker style properties use SettingsSchemeBreakerStyle and default to
    /// DefaultSquare, its member 0. Changing that enum therefore changes the choices for every
    /// breaker type at once.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeBreakerOilStyle")]
    public SettingsSchemeBreakerStyle SchemeBreakerOilStyle { get; set; }

    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeBreakerVacuumStyle")]
    public SettingsSchemeBreakerStyle SchemeBreakerVacuumStyle { get; set; }

    [Display(Order = 3)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeBreakerAirStyle")]
    public SettingsSchemeBreakerStyle SchemeBreakerAirStyle { get; set; }

    [Display(Order = 4)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeBreakerCf6Style")]
    public SettingsSchemeBreakerStyle SchemeBreakerCf6Style { get; set; }

    /// <summary>
    /// The disconnector and its regime variant share Order 5 and the same enum, and both default to
    /// Knife (0).
    /// </summary>
    [Display(Order = 5)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeDisconnectorStyle")]
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorStyle { get; set; }

    [Display(Order = 5)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeDisconnectorRegimeStyle")]
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorRegimeStyle { get; set; }

    /// <summary>
    /// The fuse disconnector enum has only Default (0) and Raldeza (1). The constructor picks
    /// Default.
    /// </summary>
    [Display(Order = 6)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeFuseDisconnectorStyle")]
    public SettingsSchemeFuseDisconnectorStyle SchemeFuseDisconnectorStyle { get; set; }

    /// <summary>
    /// Defaults to Knife, member 0 of the ground disconnector enum.
    /// </summary>
    [Display(Order = 7)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeGroundDisconnectorStyle")]
    public SettingsSchemeGroundDisconnectorStyle SchemeGroundDisconnectorStyle { get; set; }

    /// <summary>
    /// The load breaker and its regime variant both default to Breaker (0). They use Orders 8 and
    /// 9, while the disconnector pair shares a single Order.
    /// </summary>
    [Display(Order = 8)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeLoadBreakerStyle")]
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerStyle { get; set; }

    [Display(Order = 9)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeLoadBreakerRegimeStyle")]
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerRegimeStyle { get; set; }

    /// <summary>
    /// Defaults to Default (0), the first of four drawout styles.
    /// </summary>
    [Display(Order = 10)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeDrawoutStyle")]
    public SettingsSchemeDrawoutStyle SchemeDrawoutStyle { get; set; }

    /// <summary>
    /// Defaults to Default (0). The other choices are three colour-pair variants.
    /// </summary>
    [Display(Order = 11)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeValveStyle")]
    public SettingsSchemeValveStyle SchemeValveStyle { get; set; }

    /// <summary>
    /// The integer weights start here, and no attribute bounds them. Defaults are 1 for the
    /// junction, transformer, equipment and device; 2 for the cable, air, communication and pipe
    /// lines; and 5 for the bus bar.
    /// </summary>
    [Display(Order = 12)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeJunctionWeight")]
    public int SchemeJunctionWeight { get; set; }

    /// <summary>
    /// At 5, the bus bar weight is the largest default, 2.5 times the line weights of 2.
    /// </summary>
    [Display(Order = 13)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeBusBarWeight")]
    public int SchemeBusBarWeight { get; set; }

    [Display(Order = 14)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeCableLineWeight")]
    public int SchemeCableLineWeight { get; set; }

    [Display(Order = 15)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeAirLineWeight")]
    public int SchemeAirLineWeight { get; set; }

    [Display(Order = 16)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeCommunicationLineWeight")]
    public int SchemeCommunicationLineWeight { get; set; }

    [Display(Order = 17)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemePipeLineWeight")]
    public int SchemePipeLineWeight { get; set; }

    [Display(Order = 18)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeTransformerWeight")]
    public int SchemeTransformerWeight { get; set; }

    [Display(Order = 19)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeEquipmentWeight")]
    public int SchemeEquipmentWeight { get; set; }

    [Display(Order = 20)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeDeviceWeight")]
    public int SchemeDeviceWeight { get; set; }

    /// <summary>
    /// Air lines default to SolidLine (0). Cable and communication lines default to DashLine (1),
    /// so the default styles tell the line kinds apart.
    /// </summary>
    [Display(Order = 21)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeAirLineStyle")]
    public SettingsSchemeLineStyle SchemeAirLineStyle { get; set; }

    [Display(Order = 22)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeCableLineStyle")]
    public SettingsSchemeLineStyle SchemeCableLineStyle { get; set; }

    [Display(Order = 23)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemeCommunicationLineStyle")]
    public SettingsSchemeLineStyle SchemeCommunicationLineStyle { get; set; }

    /// <summary>
    /// Defaults to Default (0). The only other choice is WithBorder (1).
    /// </summary>
    [Display(Order = 24)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_SchemeElements")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__SchemePointBusBarStyle")]
    public SettingsSchemePointBusBarStyle SchemePointBusBarStyle { get; set; }

    #endregion

    #region ---------------------- Excel (Таблицы) ------------------

    /// <summary>
    /// The status and analog highlight modes both default to None, member 0 of
    /// SettingsExcelColorHighlightType. Stroke is 1 and Fill is 2.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__UseExcelStatusColors")]
    public SettingsExcelColorHighlightType UseExcelStatusColors { get; set; }

    /// <summary>
    /// A System.Drawing.Color. The constructor builds it with three-argument FromArgb, so the
    /// default alpha is 255.
    /// </summary>
    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ColorExcelStatusOn")]
    public Color ColorExcelStatusOn { get; set; }

    [Display(Order = 3)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ColorExcelStatusOff")]
    public Color ColorExcelStatusOff { get; set; }

    /// <summary>
    /// The default gray of 160,160,160 is reused for analog unreliable values.
    /// </summary>
    [Display(Order = 4)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ColorExcelStatusUnreliable")]
    public Color ColorExcelStatusUnreliable { get; set; }

    /// <summary>
    /// The analog entries jump to Order 11 after the status entries' 1 to 4, which keeps the two
    /// blocks apart in the ordering.
    /// </summary>
    [Display(Order = 11)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__UseExcelAnalogColors")]
    public SettingsExcelColorHighlightType UseExcelAnalogColors { get; set; }

    [Display(Order = 12)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ColorExcelAnalogUnreliable")]
    public Color ColorExcelAnalogUnreliable { get; set; }

    /// <summary>
    /// The alert colour defaults to the status-off red of 229,115,115. The warning colour below
    /// uses 255,213,79.
    /// </summary>
    [Display(Order = 13)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ColorExcelAnalogAlarmAlert")]
    public Color ColorExcelAnalogAlarmAlert { get; set; }

    [Display(Order = 14)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_ExcelSpreadsheets")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ColorExcelAnalogAlarmWarning")]
    public Color ColorExcelAnalogAlarmWarning { get; set; }

    #endregion

    #region ----------------------- Documents ----------------------

    /// <summary>
    /// Defaults to false.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Documents")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__CanSkipDocumentDeleteConfirmation")]
    public bool CanSkipDocumentDeleteConfirmation { get; set; }

    #endregion

    #region ---------------------- Map (Карта) ------------------------

    /// <summary>
    /// Orders 100 and 101 put the map id and the deprecated-map flag after every other map entry,
    /// since those run from 1 to 11.
    /// </summary>
    [Display(Order = 100)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapId")]
    public int MapId { get; set; }

    [Display(Order = 101)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__ShowDeprecatedMap")]
    public bool ShowDeprecatedMap { get; set; }

    /// <summary>
    /// A non-nullable string under nullable context. The constructor fills it from ComplexDefaults,
    /// which keeps the compiler from flagging it as uninitialized. Its template uses the braced
    /// placeholders prefix, zoom, x and y.
    /// </summary>
    [Display(Order = 1)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapTileUrlFormat")]
    public string MapTileUrlFormat { get; set; }

    /// <summary>
    /// The geocode template uses the placeholders query, lat, lon and limit. It shares Order 2 with
    /// the reverse template, which needs only lat and lon.
    /// </summary>
    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapGeocodeUrlFormat")]
    public string MapGeocodeUrlFormat { get; set; }

    [Display(Order = 2)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapReverseGeocodeUrlFormat")]
    public string MapReverseGeocodeUrlFormat { get; set; }

    /// <summary>
    /// The zoom range defaults to 10 through 18. The clustering limit of 15 lies inside that range.
    /// </summary>
    [Display(Order = 4)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapMinZoomLevel")]
    public int MapMinZoomLevel { get; set; }

    [Display(Order = 5)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapMaxZoomLevel")]
    public int MapMaxZoomLevel { get; set; }

    [Display(Order = 6)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapKeepZoomWhenFocusing")]
    public bool MapKeepZoomWhenFocusing { get; set; }

    /// <summary>
    /// Clustering is off by default. Its zoom limit still gets the value 15 in the constructor.
    /// </summary>
    [Display(Order = 7)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapUseClustering")]
    public bool MapUseClustering { get; set; }

    [Display(Order = 8)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapClusteringMaxZoomLevel")]
    public int MapClusteringMaxZoomLevel { get; set; }

    /// <summary>
    /// Defaults to OrderIxAndAlphabet, member 0. Alphabet is 1 and PlacemarksCount is 2.
    /// </summary>
    [Display(Order = 9)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapLayersOrder")]
    public SettingsMapLayersOrder MapLayersOrder { get; set; }

    [Display(Order = 10)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapUseLineAreaToHighlight")]
    public bool MapUseLineAreaToHighlight { get; set; }

    /// <summary>
    /// Defaults to OpenStreetMap (1), which matches the default tile template. None is 0.
    /// </summary>
    [Display(Order = 11)]
    [LocalizedGroup(ResourceKey = "RbsComplexSettings__Group_Map")]
    [LocalizedName(ResourceKey = "RbsComplexSettings__MapCopyright")]
    public SettingsMapCopyright MapCopyright { get; set; }

    #endregion

    /// <summary>
    /// Конструктор — задаёт значения по умолчанию для всех полей.
    /// </summary>
    public RbsComplexSettings()
    {
        // Each line here only stores a value, so the order of the assignments does not matter. The
        // section comments group them by the region the properties belong to.
        IsSoundSuspensionDisabled = false;

        // --- SchemeMarks ---
        SchemeMarkManuallySetIsVisible       = true;
        // Apart from the manually set flag above and the two lock flags below, every mark
        // visibility flag starts false. Of the eleven flags, three start true.
        SchemeMarkManuallyBlockedIsVisible   = false;
        SchemeMarkOperLockIsVisible          = true;
        SchemeMarkEmergencyDelockIsVisible   = true;
        SchemeMarkHasTmProviderIsVisible     = false;
        SchemeMarkAbnormalIsVisible          = false;
        SchemeMarkNormalOffForNonGroundingIsVisible = false;
        SchemeMarkNormalOffForGroundingIsVisible    = false;
        SchemeMarkUnreliableStatusIsVisible  = false;
        SchemeMarkAnalogManuallySetIsVisible = false;
        SchemeMarkAnalogHasTmProviderIsVisible = false;
        // Scale100 stores the number 100. The other choices are 60 and 140, and 0 matches no
        // member.
        SchemeMarksScale           = SettingsSchemeMarksScale.Scale100;
        // Off is assigned explicitly even though it is already the zero value of its enum.
        SchemeMarkOperLockStatus   = SettingsSchemeMarkOperLockStatus.Off;

        // Unacknowledged items start with a blinking red background rather than None.
        SchemeUnackedStyle = SettingsSchemeUnackedStyle.BlinkingRedBackground;

        // --- SchemePlacards ---
        IsSchemeGroundIndexVisible        = true;
        // Ground and gap placards start allowed for switches and custom elements, and visible in
        // the list.
        IsSchemeGroundAndGapAllowedForSwitches = true;
        IsSchemeGroundAllowedForCustomElements = true;
        IsSchemeGroundAndGapVisibleInList      = true;
        IsSchemeGroundIndexObligatoryUnique    = true;
        // This flag belongs to the Scheme group but is set here. Moving the line changes nothing.
        IsInputBreakerSwitchVisible        = true;
        // Only the backdate flag in this block starts false.
        IsSetTmTagBackdateVisible          = false;

        // --- Scheme ---
        SchemeStartupLocation = SettingsSchemeStartupLocation.TopLeft;
        // The f suffix is required. A bare 0.05 is a double, and a double cannot be assigned to a
        // float property without a cast.
        SchemeMinScale        = 0.05f;
        SchemeMaxScale        = 4.0f;
        SvgMinScale           = 0.05f;
        SvgMaxScale           = 4.0f;                      
        // ModusDefault is the first font member.
        SchemeFont            = SettingsSchemeFont.ModusDefault;
        UseSchemeBoldValues    = false;
        SchemeAddTimestampToStream = false;                  
        // Imp3 has value 4 and Imp2 has value 3, because None takes 0 and Imp0 takes 1.
        UseSchemeRedValueImportance    = SettingsSchemeAnalogColorImportance.Imp3;
        UseSchemeYellowValueImportance = SettingsSchemeAnalogColorImportance.Imp2;

        // --- Scheme elements ---
        SchemeBreakerOilStyle     = SettingsSchemeBreakerStyle.DefaultSquare;
        // Every breaker type shares the DefaultSquare default.
        SchemeBreakerVacuumStyle  = SettingsSchemeBreakerStyle.DefaultSquare;
        SchemeBreakerAirStyle     = SettingsSchemeBreakerStyle.DefaultSquare;
        SchemeBreakerCf6Style     = SettingsSchemeBreakerStyle.DefaultSquare;
        // Both disconnector properties start as Knife.
        SchemeDisconnectorStyle   = SettingsSchemeDisconnectorStyle.Knife;
        SchemeDisconnectorRegimeStyle = SettingsSchemeDisconnectorStyle.Knife;
        SchemeFuseDisconnectorStyle  = SettingsSchemeFuseDisconnectorStyle.Default;
        SchemeGroundDisconnectorStyle = SettingsSchemeGroundDisconnectorStyle.Knife;
        // Both load breaker properties start as Breaker.
        SchemeLoadBreakerStyle    = SettingsSchemeLoadBreakerStyle.Breaker;
        SchemeLoadBreakerRegimeStyle = SettingsSchemeLoadBreakerStyle.Breaker;
        SchemeDrawoutStyle       = SettingsSchemeDrawoutStyle.Default;
        SchemeValveStyle         = SettingsSchemeValveStyle.Default;
        // Junction, transformer, equipment and device weights are 1, and every line weight is 2.
        SchemeJunctionWeight     = 1;
        // The bus bar weight of 5 is the heaviest default.
        SchemeBusBarWeight       = 5;
        SchemeCableLineWeight    = 2;
        SchemeAirLineWeight      = 2;
        SchemeCommunicationLineWeight = 2;
        SchemePipeLineWeight     = 2;
        SchemeTransformerWeight  = 1;
        SchemeEquipmentWeight    = 1;
        SchemeDeviceWeight       = 1;
        // Solid for air lines and dashed for cable and communication lines.
        SchemeAirLineStyle       = SettingsSchemeLineStyle.SolidLine;
        SchemeCableLineStyle     = SettingsSchemeLineStyle.DashLine;
        SchemeCommunicationLineStyle = SettingsSchemeLineStyle.DashLine;
        SchemePointBusBarStyle   = SettingsSchemePointBusBarStyle.Default;

        // --- Excel ---
        UseExcelStatusColors     = SettingsExcelColorHighlightType.None;
        // Three-argument FromArgb sets alpha to 255, so each default colour is fully opaque. The
        // trailing hex comments show the same RGB values.
        ColorExcelStatusOn       = Color.FromArgb(129, 199, 132);   // #81C784
        ColorExcelStatusOff      = Color.FromArgb(229, 115, 115);   // #E57373
        ColorExcelStatusUnreliable = Color.FromArgb(160, 160, 160); // #A0A0A0

        // Analog highlighting also starts off, so it is independent of the status mode above.
        UseExcelAnalogColors     = SettingsExcelColorHighlightType.None;
        // This reuses the status unreliable gray and the status-off red for the alert colour.
        ColorExcelAnalogUnreliable  = Color.FromArgb(160, 160, 160);
        ColorExcelAnalogAlarmAlert  = Color.FromArgb(229, 115, 115);
        // The warning colour is the only one not shared with the status colours.
        ColorExcelAnalogAlarmWarning = Color.FromArgb(255, 213, 79);   // #FFD54F

        // --- Documents ---
        CanSkipDocumentDeleteConfirmation = false;

        // --- Map ---
        MapTileUrlFormat         = ComplexDefaults.DefaultTileUrlFormat;
        // The URL templates come from private constants, so each string is written once in the
        // class.
        MapGeocodeUrlFormat      = ComplexDefaults.DefaultGeocodeUrlFormat;
        MapReverseGeocodeUrlFormat = ComplexDefaults.DefaultReverseGeocodeUrlFormat;
        // The minimum zoom of 10 is below the maximum of 18.
        MapMinZoomLevel          = 10;
        MapMaxZoomLevel          = 18;
        MapKeepZoomWhenFocusing  = false;
        MapUseClustering         = false;
        // A clustering limit of 15 leaves zooms 16 to 18 above it within the default range.
        MapClusteringMaxZoomLevel = 15;
        // The default layer order is member 0 of SettingsMapLayersOrder.
        MapLayersOrder           = SettingsMapLayersOrder.OrderIxAndAlphabet; 
        MapUseLineAreaToHighlight = true;
        // The attribution default matches the tile source in the default template.
        MapCopyright             = SettingsMapCopyright.OpenStreetMap;

        // The default lives in a private nested const holder; the value stays 1 as long as the
        // const is unchanged.
        MapId = ComplexDefaults.DefaultMapId;
        // The deprecated map starts hidden.
        ShowDeprecatedMap = false;
    }

    /// <summary>
    /// A private static holder for const defaults, so only this class can read them. The const
    /// values are compiled into each use site, which here is only the constructor.
    /// </summary>
    private static class ComplexDefaults
    {
        /// <summary>
        /// The value taken by MapId in the constructor.
        /// </summary>
        public const int DefaultMapId = 1;
        /// <summary>
        /// The braced names are literal text in a const, not interpolation holes, because the
        /// string has no dollar prefix.
        /// </summary>
        public const string DefaultTileUrlFormat = "https://{prefix}.tile.openstreetmap.org/{zoom}/{x}/{y}.png";
        /// <summary>
        /// Four braced placeholders: query, lat, lon and limit.
        /// </summary>
        public const string DefaultGeocodeUrlFormat = "https://photon.komoot.io/api/?q={query}&lat={lat}&lon={lon}&limit={limit}";
        /// <summary>
        /// The reverse template needs only the coordinates, lat and lon.
        /// </summary>
        public const string DefaultReverseGeocodeUrlFormat = "https://photon.komoot.io/reverse?lat={lat}&lon={lon}";
    }

    /// <summary>
    /// Members take the implicit values 0, 1 and 2 by position. Inserting a member before
    /// CenterFitToWindow would renumber it, and any stored numeric value would then read as a
    /// different choice.
    /// </summary>
    public enum SettingsSchemeStartupLocation
    {
        /// <summary>
        /// Enum member keys follow the pattern class name, double underscore, enum name,
        /// underscore, member name.
        /// </summary>
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeStartupLocation_TopLeft")]
        TopLeft,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeStartupLocation_Center")]
        Center,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeStartupLocation_CenterFitToWindow")]
        CenterFitToWindow
    }

    /// <summary>
    /// Four fonts numbered 0 to 3. ModusDefault at 0 is also the constructor default.
    /// </summary>
    public enum SettingsSchemeFont
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeFont_ModusDefault")]
        ModusDefault,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeFont_Arial")]
        Arial,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeFont_Roboto")]
        Roboto,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeFont_ArialNarrow")]
        ArialNarrow
    }

    /// <summary>
    /// Five members numbered 0 to 4. None comes before Imp0, so each ImpN has the value N + 1.
    /// </summary>
    public enum SettingsSchemeAnalogColorImportance
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeAnalogColorImportance_None")]
        None,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeAnalogColorImportance_Imp0")]
        Imp0,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeAnalogColorImportance_Imp1")]
        Imp1,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeAnalogColorImportance_Imp2")]
        Imp2,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeAnalogColorImportance_Imp3")]
        Imp3
    }

    /// <summary>
    /// Explicit values make the stored number equal the percentage in the name. The zero value of
    /// this enum is not a named member, so a field that was never set holds no listed choice.
    /// </summary>
    public enum SettingsSchemeMarksScale
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeMarksScale_Scale60")] Scale60 = 60,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeMarksScale_Scale100")] Scale100 = 100,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeMarksScale_Scale140")] Scale140 = 140
    }

    /// <summary>
    /// Only two states. Off at 0 doubles as the zero value.
    /// </summary>
    public enum SettingsSchemeMarkOperLockStatus
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeMarkOperLockStatus_Off")]
        Off,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeMarkOperLockStatus_On")]
        On
    }

    /// <summary>
    /// Four styles numbered 0 to 3. None at 0 is not the constructor default.
    /// </summary>
    public enum SettingsSchemeUnackedStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeUnackedStyle_None")]
        None,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeUnackedStyle_BlinkingRedBackground")]
        BlinkingRedBackground,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeUnackedStyle_BlinkingRedBorder")]
        BlinkingRedBorder,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeUnackedStyle_ConstantRedBorder")]
        ConstantRedBorder
    }

    /// <summary>
    /// Nine styles numbered 0 to 8 in declaration order, shared by all four breaker properties.
    /// </summary>
    public enum SettingsSchemeBreakerStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_DefaultSquare")]
        DefaultSquare,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_Diamond")]
        Diamond,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_SquareRedGreen")]
        SquareRedGreen,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_SquareGreenRed")]
        SquareGreenRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_Circle")]
        Circle,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_SquareTransparentRed")]
        SquareTransparentRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_CircleTransparentRed")]
        CircleTransparentRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_DiamondTransparentRed")]
        DiamondTransparentRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeBreakerStyle_Knife")]
        Knife
    }

    /// <summary>
    /// Seven styles numbered 0 to 6, used by both disconnector properties.
    /// </summary>
    public enum SettingsSchemeDisconnectorStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_Knife")]
        Knife,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_KnifeCircle")]
        KnifeCircle,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_CylinderGreenRed")]
        CylinderGreenRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_KnifeTwoCircles")]
        KnifeTwoCircles,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_CylinderTransparentRed")]
        CylinderTransparentRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_Raldeza")]
        Raldeza,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDisconnectorStyle_KnifeRedGreen")]
        KnifeRedGreen
    }

    /// <summary>
    /// The trailing comma after the last member is legal C# and adds no member.
    /// </summary>
    public enum SettingsSchemeFuseDisconnectorStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeFuseDisconnectorStyle_Default")]
        Default,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeFuseDisconnectorStyle_Raldeza")]
        Raldeza,
    }

    /// <summary>
    /// Two styles. Knife at 0 is the constructor default.
    /// </summary>
    public enum SettingsSchemeGroundDisconnectorStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeGroundDisconnectorStyle_Knife")]
        Knife,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeGroundDisconnectorStyle_Raldeza")]
        Raldeza,
    }

    /// <summary>
    /// Five styles numbered 0 to 4, shared by the load breaker and its regime variant.
    /// </summary>
    public enum SettingsSchemeLoadBreakerStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLoadBreakerStyle_Breaker")]
        Breaker,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLoadBreakerStyle_Triangle")]
        Triangle,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLoadBreakerStyle_DiamondWithConnectorsGreenRed")]
        DiamondWithConnectorsGreenRed,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLoadBreakerStyle_KnifeTwoCircles")]
        KnifeTwoCircles,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLoadBreakerStyle_DiamondTransparentRed")]
        DiamondTransparentRed
    }

    /// <summary>
    /// Four drawout styles numbered 0 to 3.
    /// </summary>
    public enum SettingsSchemeDrawoutStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDrawoutStyle_Default")]
        Default,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDrawoutStyle_Special")]
        Special,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDrawoutStyle_ModusLike")]
        ModusLike,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeDrawoutStyle_Raldeza")]
        Raldeza
    }

    /// <summary>
    /// Four valve styles numbered 0 to 3.
    /// </summary>
    public enum SettingsSchemeValveStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeValveStyle_Default")]
        Default,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeValveStyle_BlackGreen")]
        BlackGreen,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeValveStyle_RedGreen")]
        RedGreen,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeValveStyle_GreenRed")]
        GreenRed
    }

    /// <summary>
    /// Two styles. Default at 0 is the constructor default.
    /// </summary>
    public enum SettingsSchemePointBusBarStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemePointBusBarStyle_Default")]
        Default,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemePointBusBarStyle_WithBorder")]
        WithBorder
    }

    /// <summary>
    /// Four styles numbered 0 to 3, shared by the three line style properties.
    /// </summary>
    public enum SettingsSchemeLineStyle
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLineStyle_SolidLine")]
        SolidLine,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLineStyle_DashLine")]
        DashLine,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLineStyle_DotLine")]
        DotLine,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsSchemeLineStyle_DashDotLine")]
        DashDotLine
    }

    /// <summary>
    /// Таблицы — режим подсветки ячеек цветом.
    /// </summary>
    public enum SettingsExcelColorHighlightType
    {
        /// <summary>
        /// None is 0, Stroke is 1 and Fill is 2. None is the default for both highlight modes.
        /// </summary>
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsExcelColorHighlightType_None")]
        None,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsExcelColorHighlightType_Stroke")]
        Stroke,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsExcelColorHighlightType_Fill")]
        Fill
    }

    /// <summary>
    /// Has the same five member names as SettingsSchemeAnalogColorImportance in the same order, so
    /// a numeric cast between the two maps each member to the one with the same name.
    /// </summary>
    public enum SettingsTableAnalogColorImportance
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsTableAnalogColorImportance_None")] None,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsTableAnalogColorImportance_Imp0")] Imp0,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsTableAnalogColorImportance_Imp1")] Imp1,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsTableAnalogColorImportance_Imp2")] Imp2,
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsTableAnalogColorImportance_Imp3")] Imp3
    }

    /// <summary>
    /// Two members. OpenStreetMap at 1 is the constructor default, not the zero value.
    /// </summary>
    public enum SettingsMapCopyright
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsMapCopyright_None")]
        None,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsMapCopyright_OpenStreetMap")]
        OpenStreetMap
    }

    /// <summary>
    /// Three orderings numbered 0 to 2. OrderIxAndAlphabet at 0 is the constructor default.
    /// </summary>
    public enum SettingsMapLayersOrder
    {
        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsMapLayersOrder_OrderIxAndAlphabet")]
        OrderIxAndAlphabet,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsMapLayersOrder_Alphabet")]
        Alphabet,

        [LocalizedName(ResourceKey = "RbsComplexSettings__SettingsMapLayersOrder_PlacemarksCount")]
        PlacemarksCount
    }
}
