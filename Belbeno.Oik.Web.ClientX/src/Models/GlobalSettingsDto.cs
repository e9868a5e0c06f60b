/*
 * Carries global display settings, each with its default: which scheme marks show, mark scale,
 * unacknowledged style, grounding rules, zoom limits, font, element and line styles, line weights,
 * and Excel cell coloring. Any value not set by the caller keeps the default given here.
 */
using System.Drawing;

namespace Belbeno.Oik.Web.ClientX.Models;

public class GlobalSettingsDto
{
    /// <summary>
    /// Defaults to map 1.
    /// </summary>
    public int MapId { get; set; } = 1;

    public bool IsSoundSuspensionDisabled { get; set; }

    /// <summary>
    /// Of the scheme mark flags, only manually set, operational lock and emergency delock marks are
    /// visible by default.
    /// </summary>
    public bool SchemeMarkManuallySetIsVisible { get; set; } = true;

    public bool SchemeMarkManuallyBlockedIsVisible { get; set; } = false;

    public bool SchemeMarkOperLockIsVisible { get; set; } = true;

    public bool SchemeMarkHasTmProviderIsVisible { get; set; } = false;

    public bool SchemeMarkEmergencyDelockIsVisible { get; set; } = true;

    public bool SchemeMarkAbnormalIsVisible { get; set; } = false;

    public bool SchemeMarkNormalOffForNonGroundingIsVisible { get; set; } = false;

    public bool SchemeMarkNormalOffForGroundingIsVisible { get; set; } = false;

    public bool SchemeMarkUnreliableStatusIsVisible { get; set; } = false;

    public bool SchemeMarkAnalogManuallySetIsVisible { get; set; } = false;

    public bool SchemeMarkAnalogHasTmProviderIsVisible { get; set; } = false;

    /// <summary>
    /// Scale100 is read through GetScale, which divides the enum's integer by 100.
    /// </summary>
    public SettingsSchemeMarksScale SchemeMarksScale { get; set; } = SettingsSchemeMarksScale.Scale100;

    public SettingsSchemeMarkOperLockStatus SchemeMarkOperLockStatus { get; set; } =
        SettingsSchemeMarkOperLockStatus.Off;

    /// <summary>
    /// This default counts as blinking for IsBlinking.
    /// </summary>
    public SettingsSchemeUnackedStyle SchemeUnackedStyle { get; set; } =
        SettingsSchemeUnackedStyle.BlinkingRedBackground;

    /// <summary>
    /// All five grounding flags default to true.
    /// </summary>
    public bool IsSchemeGroundIndexVisible { get; set; } = true;

    public bool IsSchemeGroundAndGapAllowedForSwitches { get; set; } = true;

    public bool IsSchemeGroundAllowedForCustomElements { get; set; } = true;

    public bool IsSchemeGroundAndGapVisibleInList { get; set; } = true;

    public bool IsSchemeGroundIndexObligatoryUnique { get; set; } = true;

    public bool IsInputBreakerSwitchVisible { get; set; } = true;

    public bool IsSetTmTagBackdateVisible { get; set; } = false;

    /// <summary>
    /// New scheme views start at the top left unless changed.
    /// </summary>
    public SettingsSchemeStartupLocation SchemeStartupLocation { get; set; } =
        SettingsSchemeStartupLocation.TopLeft;

    /// <summary>
    /// Scheme zoom ranges from 0.05 to 4 by default, i.e. 5% to 400%.
    /// </summary>
    public float SchemeMinScale { get; set; } = 0.05f;

    public float SchemeMaxScale { get; set; } = 4f;

    /// <summary>
    /// SVG zoom has the same default range as schemes, 0.05 to 4.
    /// </summary>
    public float SvgMinScale { get; set; } = 0.05f;

    public float SvgMaxScale { get; set; } = 4f;

    public SettingsSchemeFont SchemeFont { get; set; } = SettingsSchemeFont.ModusDefault;

    public bool UseSchemeBoldValues { get; set; } = false;

    public bool SchemeAddTimestampToStream { get; set; } = false;
    
    /// <summary>
    /// Defaults to Imp3 for red values, while yellow values below default to Imp2.
    /// </summary>
    public SettingsSchemeAnalogColorImportance UseSchemeRedValueImportance { get; set; } =
        SettingsSchemeAnalogColorImportance.Imp3;

    public SettingsSchemeAnalogColorImportance UseSchemeYellowValueImportance { get; set; } =
        SettingsSchemeAnalogColorImportance.Imp2;
    /// <summary>
    /// Each breaker type (oil, vacuum, air, Cf6) has its own style, all defaulting to
    /// DefaultSquare.
    /// </summary>
    public SettingsSchemeBreakerStyle SchemeBreakerOilStyle { get; set; } =
        SettingsSchemeBreakerStyle.DefaultSquare;

    public SettingsSchemeBreakerStyle SchemeBreakerVacuumStyle { get; set; } =
        SettingsSchemeBreakerStyle.DefaultSquare;

    public SettingsSchemeBreakerStyle SchemeBreakerAirStyle { get; set; } =
        SettingsSchemeBreakerStyle.DefaultSquare;

    public SettingsSchemeBreakerStyle SchemeBreakerCf6Style { get; set; } =
        SettingsSchemeBreakerStyle.DefaultSquare;

    /// <summary>
    /// Disconnectors and their regime variant each have their own style, both Knife by default.
    /// </summary>
    public SettingsSchemeDisconnectorStyle SchemeDisconnectorStyle { get; set; } =
        SettingsSchemeDisconnectorStyle.Knife;

    public SettingsSchemeDisconnectorStyle SchemeDisconnectorRegimeStyle { get; set; } =
        SettingsSchemeDisconnectorStyle.Knife;

    public SettingsSchemeGroundDisconnectorStyle SchemeGroundDisconnectorStyle { get; set; } =
        SettingsSchemeGroundDisconnectorStyle.Knife;

    public SettingsSchemeFuseDisconnectorStyle SchemeFuseDisconnectorStyle { get; set; } =
        SettingsSchemeFuseDisconnectorStyle.Default;

    /// <summary>
    /// Load breakers and their regime variant default to the Breaker style.
    /// </summary>
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerStyle { get; set; } =
        SettingsSchemeLoadBreakerStyle.Breaker;

    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerRegimeStyle { get; set; } =
        SettingsSchemeLoadBreakerStyle.Breaker;

    public SettingsSchemeDrawoutStyle SchemeDrawoutStyle { get; set; } =
        SettingsSchemeDrawoutStyle.Default;

    public SettingsSchemeValveStyle SchemeValveStyle { get; set; } =
        SettingsSchemeValveStyle.Default;

    /// <summary>
    /// Weights are integers per element kind; bus bars default to 5, lines to 2, and the rest to 1.
    /// </summary>
    public int SchemeJunctionWeight { get; set; } = 1;

    public int SchemeBusBarWeight { get; set; } = 5;

    public int SchemeCableLineWeight { get; set; } = 2;

    public int SchemeAirLineWeight { get; set; } = 2;

    public int SchemeCommunicationLineWeight { get; set; } = 2;

    public int SchemePipeLineWeight { get; set; } = 2;

    public int SchemeTransformerWeight { get; set; } = 1;

    public int SchemeEquipmentWeight { get; set; } = 1;
    
    public int SchemeDeviceWeight { get; set; } = 1;

    /// <summary>
    /// Air lines default to solid; cable and communication lines default to dashed.
    /// </summary>
    public SettingsSchemeLineStyle SchemeAirLineStyle { get; set; } =
        SettingsSchemeLineStyle.SolidLine;

    public SettingsSchemeLineStyle SchemeCableLineStyle { get; set; } =
        SettingsSchemeLineStyle.DashLine;

    public SettingsSchemeLineStyle SchemeCommunicationLineStyle { get; set; } =
        SettingsSchemeLineStyle.DashLine;

    public SettingsSchemePointBusBarStyle SchemePointBusBarStyle { get; set; } =
        SettingsSchemePointBusBarStyle.Default;

    ///// EXCEL COLORING /////////////////////////// 
    
    public SettingsExcelColorHighlightType UseExcelStatusColors { get; set; } =
        SettingsExcelColorHighlightType.None;
    /// <summary>
    /// FromArgb with three components gives fully opaque colors; the off status color matches the
    /// analog alert color below.
    /// </summary>
    public Color ColorExcelStatusOn { get; set; } = Color.FromArgb(129, 199, 132);
    public Color ColorExcelStatusOff { get; set; } = Color.FromArgb(229, 115, 115);
    /// <summary>
    /// The same gray is used for unreliable status and unreliable analog values.
    /// </summary>
    public Color ColorExcelStatusUnreliable { get; set; } = Color.FromArgb(160, 160, 160);
    
    /// <summary>
    /// Like the status coloring above, analog coloring defaults to None.
    /// </summary>
    public SettingsExcelColorHighlightType UseExcelAnalogColors { get; set; } =
        SettingsExcelColorHighlightType.None;
    public Color ColorExcelAnalogUnreliable { get; set; } = Color.FromArgb(160, 160, 160);
    public Color ColorExcelAnalogAlarmAlert { get; set; } = Color.FromArgb(229, 115, 115);
    /// <summary>
    /// Warning uses its own color; alert reuses the off status red.
    /// </summary>
    public Color ColorExcelAnalogAlarmWarning { get; set; } = Color.FromArgb(255, 213, 79);
}
