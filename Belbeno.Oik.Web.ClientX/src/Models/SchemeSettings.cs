/*
 * Holds the scheme part of the global settings, built by Create, which copies each setting field
 * by field from a GlobalSettingsDto and adds the scheme customizations. All setting properties are
 * init-only, so once Create returns they stay fixed for the instance. The customizations are
 * filtered to the valid ones and sorted by Order, highest first, so code walking the list meets
 * higher-ordered entries first. GetTmAccumColor is the one computed member: it picks a colour from
 * an accumulator's flags rather than from any setting.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// The scheme's drawing settings: the global settings' scheme part, with the scheme
/// customizations (dispatch roles and voltage levels) that recolour elements.
/// </summary>
public class SchemeSettings
{
    /// <summary>
    /// Colour of an accumulator's value in its dialog (on a dark ground): white when unreliable or
    /// invalid, as the scheme draws such values, otherwise green.
    /// </summary>
    public string GetTmAccumColor(Belbeno.Oik.Web.ClientX.Models.Tm.TmAccum tmAccum) =>
        tmAccum.IsUnreliable || tmAccum.IsInvalid ? "#FFFFFF" : "#00FF00";

    /// <summary>
    /// Startup location, scale limits and font are copied unchanged; nothing here checks that
    /// SchemeMinScale is not above SchemeMaxScale, so that ordering rests with the global settings.
    /// </summary>
    public SettingsSchemeStartupLocation SchemeStartupLocation { get; init; }

    public float SchemeMinScale { get; init; }

    public float SchemeMaxScale { get; init; }

    public SettingsSchemeFont SchemeFont { get; init; }

    public bool UseSchemeBoldValues { get; init; }

    /// <summary>
    /// The red and yellow importance settings share one enum type, so both choose among the same
    /// levels, but Create fills each from its own DTO field, so they can differ.
    /// </summary>
    public SettingsSchemeAnalogColorImportance UseSchemeRedValueImportance { get; init; }

    public SettingsSchemeAnalogColorImportance UseSchemeYellowValueImportance { get; init; }

    public bool SchemeAddTimestampToStream { get; init; }

    /// <summary>
    /// The ground and gap flags are independent booleans, each set from its own DTO field, so any
    /// combination can occur, such as ground allowed for switches but hidden in the list.
    /// </summary>
    public bool IsSchemeGroundIndexVisible { get; init; }

    public bool IsSchemeGroundAndGapAllowedForSwitches { get; init; }

    public bool IsSchemeGroundAllowedForCustomElements { get; init; }

    public bool IsSchemeGroundAndGapVisibleInList { get; init; }

    public bool IsInputBreakerSwitchVisible { get; init; }

    public bool IsSetTmTagBackdateVisible { get; init; }

    /// <summary>
    /// The mark settings that follow are mostly per-mark visibility booleans; SchemeMarksScale,
    /// SchemeUnackedStyle and SchemeMarkOperLockStatus are enum choices instead, copied the same
    /// way.
    /// </summary>
    public SettingsSchemeMarksScale SchemeMarksScale { get; init; }

    public bool SchemeMarkManuallySetIsVisible { get; init; }

    public bool SchemeMarkManuallyBlockedIsVisible { get; init; }

    public bool SchemeMarkOperLockIsVisible { get; init; }

    public bool SchemeMarkEmergencyDelockIsVisible { get; init; }

    public bool SchemeMarkHasTmProviderIsVisible { get; init; }

    public bool SchemeMarkAbnormalIsVisible { get; init; }

    public bool SchemeMarkNormalOffForNonGroundingIsVisible { get; init; }

    public bool SchemeMarkNormalOffForGroundingIsVisible { get; init; }

    public bool SchemeMarkUnreliableStatusIsVisible { get; init; }

    public SettingsSchemeUnackedStyle SchemeUnackedStyle { get; init; }

    public bool SchemeMarkAnalogManuallySetIsVisible { get; init; }

    public bool SchemeMarkAnalogHasTmProviderIsVisible { get; init; }

    public SettingsSchemeMarkOperLockStatus SchemeMarkOperLockStatus { get; init; }

    /// <summary>
    /// The four breaker kinds share SettingsSchemeBreakerStyle but each has its own property, so
    /// oil, vacuum, air and Cf6 breakers can be drawn in different styles.
    /// </summary>
    public SettingsSchemeBreakerStyle SchemeBreakerOilStyle { get; init; }

    public SettingsSchemeBreakerStyle SchemeBreakerVacuumStyle { get; init; }

    public SettingsSchemeBreakerStyle SchemeBreakerAirStyle { get; init; }

    public SettingsSchemeBreakerStyle SchemeBreakerCf6Style { get; init; }

    /// <summary>
    /// Load breakers and disconnectors each have a plain and a Regime style of the same enum type,
    /// so the two cases pick from the same set of styles independently.
    /// </summary>
    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerStyle { get; init; }

    public SettingsSchemeLoadBreakerStyle SchemeLoadBreakerRegimeStyle { get; init; }

    public SettingsSchemeDisconnectorStyle SchemeDisconnectorStyle { get; init; }

    public SettingsSchemeDisconnectorStyle SchemeDisconnectorRegimeStyle { get; init; }

    /// <summary>
    /// Fuse disconnectors, ground disconnectors, drawouts and valves each have a style enum of
    /// their own, unlike the shared breaker and line style types.
    /// </summary>
    public SettingsSchemeFuseDisconnectorStyle SchemeFuseDisconnectorStyle { get; init; }

    public SettingsSchemeGroundDisconnectorStyle SchemeGroundDisconnectorStyle { get; init; }

    public SettingsSchemeDrawoutStyle SchemeDrawoutStyle { get; init; }

    public SettingsSchemeValveStyle SchemeValveStyle { get; init; }

    /// <summary>
    /// The weights are plain ints copied with no range applied here, so a zero or negative weight
    /// reaches whatever draws with it unchanged.
    /// </summary>
    public int SchemeJunctionWeight { get; init; }

    public int SchemeBusBarWeight { get; init; }

    public int SchemeAirLineWeight { get; init; }

    public int SchemeCableLineWeight { get; init; }

    public int SchemeCommunicationLineWeight { get; init; }

    /// <summary>
    /// Pipe lines have a weight here but no style property, while air, cable and communication
    /// lines have both.
    /// </summary>
    public int SchemePipeLineWeight { get; init; }

    public int SchemeTransformerWeight { get; init; }

    public int SchemeEquipmentWeight { get; init; }

    public int SchemeDeviceWeight { get; init; }

    /// <summary>
    /// The three line styles share SettingsSchemeLineStyle, so each line kind picks from the same
    /// style set.
    /// </summary>
    public SettingsSchemeLineStyle SchemeAirLineStyle { get; init; }

    public SettingsSchemeLineStyle SchemeCableLineStyle { get; init; }

    public SettingsSchemeLineStyle SchemeCommunicationLineStyle { get; init; }

    public SettingsSchemePointBusBarStyle SchemePointBusBarStyle { get; init; }

    /// <summary>The valid customizations, the most specific first.</summary>
    public IReadOnlyList<SchemeCustomization> Customizations { get; init; } = Array.Empty<SchemeCustomization>();

    /// <summary>
    /// Both arguments must be non-null: a null settings fails on the first field read, and a null
    /// customizations list fails in Where. The passed list itself is not changed, because ToList
    /// builds a new one.
    /// </summary>
    public static SchemeSettings Create(GlobalSettingsDto settings, List<SchemeCustomization> customizations)
    {
        // In Customizations, invalid entries are dropped before sorting; for input orders 2, 7 and
        // 4 with the 4 invalid, the list becomes 7 then 2. OrderByDescending is stable, so
        // customizations with equal Order keep their input order.
        return new SchemeSettings
        {
            SchemeStartupLocation = settings.SchemeStartupLocation,
            SchemeMinScale = settings.SchemeMinScale,
            SchemeMaxScale = settings.SchemeMaxScale,
            SchemeFont = settings.SchemeFont,
            UseSchemeBoldValues = settings.UseSchemeBoldValues,
            UseSchemeRedValueImportance = settings.UseSchemeRedValueImportance,
            UseSchemeYellowValueImportance = settings.UseSchemeYellowValueImportance,
            SchemeAddTimestampToStream = settings.SchemeAddTimestampToStream,
            IsSchemeGroundIndexVisible = settings.IsSchemeGroundIndexVisible,
            IsSchemeGroundAndGapAllowedForSwitches = settings.IsSchemeGroundAndGapAllowedForSwitches,
            IsSchemeGroundAllowedForCustomElements = settings.IsSchemeGroundAllowedForCustomElements,
            IsSchemeGroundAndGapVisibleInList = settings.IsSchemeGroundAndGapVisibleInList,
            IsInputBreakerSwitchVisible = settings.IsInputBreakerSwitchVisible,
            IsSetTmTagBackdateVisible = settings.IsSetTmTagBackdateVisible,
            SchemeMarksScale = settings.SchemeMarksScale,
            SchemeMarkManuallySetIsVisible = settings.SchemeMarkManuallySetIsVisible,
            SchemeMarkManuallyBlockedIsVisible = settings.SchemeMarkManuallyBlockedIsVisible,
            SchemeMarkOperLockIsVisible = settings.SchemeMarkOperLockIsVisible,
            SchemeMarkEmergencyDelockIsVisible = settings.SchemeMarkEmergencyDelockIsVisible,
            SchemeMarkHasTmProviderIsVisible = settings.SchemeMarkHasTmProviderIsVisible,
            SchemeMarkAbnormalIsVisible = settings.SchemeMarkAbnormalIsVisible,
            SchemeMarkNormalOffForNonGroundingIsVisible = settings.SchemeMarkNormalOffForNonGroundingIsVisible,
            SchemeMarkNormalOffForGroundingIsVisible = settings.SchemeMarkNormalOffForGroundingIsVisible,
            SchemeMarkUnreliableStatusIsVisible = settings.SchemeMarkUnreliableStatusIsVisible,
            SchemeUnackedStyle = settings.SchemeUnackedStyle,
            SchemeMarkAnalogManuallySetIsVisible = settings.SchemeMarkAnalogManuallySetIsVisible,
            SchemeMarkAnalogHasTmProviderIsVisible = settings.SchemeMarkAnalogHasTmProviderIsVisible,
            SchemeMarkOperLockStatus = settings.SchemeMarkOperLockStatus,
            SchemeBreakerOilStyle = settings.SchemeBreakerOilStyle,
            SchemeBreakerVacuumStyle = settings.SchemeBreakerVacuumStyle,
            SchemeBreakerAirStyle = settings.SchemeBreakerAirStyle,
            SchemeBreakerCf6Style = settings.SchemeBreakerCf6Style,
            SchemeLoadBreakerStyle = settings.SchemeLoadBreakerStyle,
            SchemeLoadBreakerRegimeStyle = settings.SchemeLoadBreakerRegimeStyle,
            SchemeDisconnectorStyle = settings.SchemeDisconnectorStyle,
            SchemeDisconnectorRegimeStyle = settings.SchemeDisconnectorRegimeStyle,
            SchemeFuseDisconnectorStyle = settings.SchemeFuseDisconnectorStyle,
            SchemeGroundDisconnectorStyle = settings.SchemeGroundDisconnectorStyle,
            SchemeDrawoutStyle = settings.SchemeDrawoutStyle,
            SchemeValveStyle = settings.SchemeValveStyle,
            SchemeJunctionWeight = settings.SchemeJunctionWeight,
            SchemeBusBarWeight = settings.SchemeBusBarWeight,
            SchemeAirLineWeight = settings.SchemeAirLineWeight,
            SchemeCableLineWeight = settings.SchemeCableLineWeight,
            SchemeCommunicationLineWeight = settings.SchemeCommunicationLineWeight,
            SchemePipeLineWeight = settings.SchemePipeLineWeight,
            SchemeTransformerWeight = settings.SchemeTransformerWeight,
            SchemeEquipmentWeight = settings.SchemeEquipmentWeight,
            SchemeDeviceWeight = settings.SchemeDeviceWeight,
            SchemeAirLineStyle = settings.SchemeAirLineStyle,
            SchemeCableLineStyle = settings.SchemeCableLineStyle,
            SchemeCommunicationLineStyle = settings.SchemeCommunicationLineStyle,
            SchemePointBusBarStyle = settings.SchemePointBusBarStyle,
            Customizations = customizations.Where(c => c.IsValid).OrderByDescending(c => c.Order).ToList(),
        };
    }
}
