/*
 * Converts between AppSettingsDto and AppSettings with two extension methods, one for each
 * direction. Each method builds a new object and copies every property declared on AppSettingsDto
 * one to one, with no conversion, validation or clamping. A round trip therefore returns equal
 * values, as long as both property lists keep matching. The source object is never changed. A
 * property added to the DTO must be added to both initializers, or it will silently fail to cross
 * over.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices;

/// <summary>
/// Методы расширения для преобразования AppSettingsDto в AppSettings и обратно
/// </summary>
public static class AppSettingsMapperExtensions
{
   /// <summary>
   /// Преобразует AppSettingsDto в AppSettings
   /// </summary>
   public static AppSettings MapToEntity(this AppSettingsDto dto)
   {
      // The object initializer reads every property straight from dto, so a null dto throws
      // NullReferenceException on the first read. Enum, numeric and Color values are value types
      // and are copied. The three map URL strings are passed by reference, which is harmless
      // because strings are immutable. Any AppSettings property that is not listed here keeps
      // whatever default AppSettings gives it.
      return new AppSettings
      {
         IsSoundSuspensionDisabled = dto.IsSoundSuspensionDisabled,
         SchemeMarkManuallySetIsVisible = dto.SchemeMarkManuallySetIsVisible,
         SchemeMarkManuallyBlockedIsVisible = dto.SchemeMarkManuallyBlockedIsVisible,
         SchemeMarkOperLockIsVisible = dto.SchemeMarkOperLockIsVisible,
         SchemeMarkHasTmProviderIsVisible = dto.SchemeMarkHasTmProviderIsVisible,
         SchemeMarkEmergencyDelockIsVisible = dto.SchemeMarkEmergencyDelockIsVisible,
         SchemeMarkAbnormalIsVisible = dto.SchemeMarkAbnormalIsVisible,
         SchemeMarkNormalOffForNonGroundingIsVisible = dto.SchemeMarkNormalOffForNonGroundingIsVisible,
         SchemeMarkNormalOffForGroundingIsVisible = dto.SchemeMarkNormalOffForGroundingIsVisible,
         SchemeMarkUnreliableStatusIsVisible = dto.SchemeMarkUnreliableStatusIsVisible,
         SchemeMarkAnalogManuallySetIsVisible = dto.SchemeMarkAnalogManuallySetIsVisible,
         SchemeMarkAnalogHasTmProviderIsVisible = dto.SchemeMarkAnalogHasTmProviderIsVisible,
         SchemeMarksScale = dto.SchemeMarksScale,
         SchemeUnackedStyle = dto.SchemeUnackedStyle,
         SchemeMarkOperLockStatus = dto.SchemeMarkOperLockStatus,
         IsSchemeGroundIndexVisible = dto.IsSchemeGroundIndexVisible,
         IsSchemeGroundAndGapAllowedForSwitches = dto.IsSchemeGroundAndGapAllowedForSwitches,
         IsSchemeGroundAllowedForCustomElements = dto.IsSchemeGroundAllowedForCustomElements,
         IsSchemeGroundAndGapVisibleInList = dto.IsSchemeGroundAndGapVisibleInList,
         IsSchemeGroundIndexObligatoryUnique = dto.IsSchemeGroundIndexObligatoryUnique,
         SchemeStartupLocation = dto.SchemeStartupLocation,
         SchemeMinScale = dto.SchemeMinScale,
         SchemeMaxScale = dto.SchemeMaxScale,
         SvgMinScale = dto.SvgMinScale,
         SvgMaxScale = dto.SvgMaxScale,
         SchemeFont = dto.SchemeFont,
         UseSchemeBoldValues = dto.UseSchemeBoldValues,
         UseSchemeRedValueImportance = dto.UseSchemeRedValueImportance,
         UseSchemeYellowValueImportance = dto.UseSchemeYellowValueImportance,
         SchemeAddTimestampToStream = dto.SchemeAddTimestampToStream,
         IsInputBreakerSwitchVisible = dto.IsInputBreakerSwitchVisible,
         IsSetTmTagBackdateVisible = dto.IsSetTmTagBackdateVisible,
         SchemeBreakerOilStyle = dto.SchemeBreakerOilStyle,
         SchemeBreakerVacuumStyle = dto.SchemeBreakerVacuumStyle,
         SchemeBreakerAirStyle = dto.SchemeBreakerAirStyle,
         SchemeBreakerCf6Style = dto.SchemeBreakerCf6Style,
         SchemeLoadBreakerStyle = dto.SchemeLoadBreakerStyle,
         SchemeLoadBreakerRegimeStyle = dto.SchemeLoadBreakerRegimeStyle,
         SchemeDisconnectorStyle = dto.SchemeDisconnectorStyle,
         SchemeDisconnectorRegimeStyle = dto.SchemeDisconnectorRegimeStyle,
         SchemeFuseDisconnectorStyle = dto.SchemeFuseDisconnectorStyle,
         SchemeGroundDisconnectorStyle = dto.SchemeGroundDisconnectorStyle,
         SchemeDrawoutStyle = dto.SchemeDrawoutStyle,
         SchemeValveStyle = dto.SchemeValveStyle,
         SchemeJunctionWeight = dto.SchemeJunctionWeight,
         SchemeBusBarWeight = dto.SchemeBusBarWeight,
         SchemeCableLineWeight = dto.SchemeCableLineWeight,
         SchemeAirLineWeight = dto.SchemeAirLineWeight,
         SchemeCommunicationLineWeight = dto.SchemeCommunicationLineWeight,
         SchemePipeLineWeight = dto.SchemePipeLineWeight,
         SchemeTransformerWeight = dto.SchemeTransformerWeight,
         SchemeEquipmentWeight = dto.SchemeEquipmentWeight,
         SchemeDeviceWeight = dto.SchemeDeviceWeight,
         SchemeAirLineStyle = dto.SchemeAirLineStyle,
         SchemeCableLineStyle = dto.SchemeCableLineStyle,
         SchemeCommunicationLineStyle = dto.SchemeCommunicationLineStyle,
         SchemePointBusBarStyle = dto.SchemePointBusBarStyle,
         UseExcelStatusColors = dto.UseExcelStatusColors,
         ColorExcelStatusOn = dto.ColorExcelStatusOn,
         ColorExcelStatusOff = dto.ColorExcelStatusOff,
         ColorExcelStatusUnreliable = dto.ColorExcelStatusUnreliable,
         UseExcelAnalogColors = dto.UseExcelAnalogColors,
         ColorExcelAnalogUnreliable = dto.ColorExcelAnalogUnreliable,
         ColorExcelAnalogAlarmAlert = dto.ColorExcelAnalogAlarmAlert,
         ColorExcelAnalogAlarmWarning = dto.ColorExcelAnalogAlarmWarning,
         CanSkipDocumentDeleteConfirmation = dto.CanSkipDocumentDeleteConfirmation,
         MapTileUrlFormat = dto.MapTileUrlFormat,
         MapGeocodeUrlFormat = dto.MapGeocodeUrlFormat,
         MapReverseGeocodeUrlFormat = dto.MapReverseGeocodeUrlFormat,
         MapMinZoomLevel = dto.MapMinZoomLevel,
         MapMaxZoomLevel = dto.MapMaxZoomLevel,
         MapKeepZoomWhenFocusing = dto.MapKeepZoomWhenFocusing,
         MapUseClustering = dto.MapUseClustering,
         MapClusteringMaxZoomLevel = dto.MapClusteringMaxZoomLevel,
         MapLayersOrder = dto.MapLayersOrder,
         MapUseLineAreaToHighlight = dto.MapUseLineAreaToHighlight,
         MapCopyright = dto.MapCopyright,
         MapId = dto.MapId,
         ShowDeprecatedMap = dto.ShowDeprecatedMap,
      };
   }

   /// <summary>
   /// Преобразует AppSettings в AppSettingsDto
   /// </summary>
   public static AppSettingsDto MapToDto(this AppSettings entity)
   {
      // The initializer first runs the AppSettingsDto constructor, which fills in every default,
      // and then replaces each default with the value from entity. A property missing from this
      // list would therefore come out as the DTO default rather than the stored setting. For
      // example, if MapId were dropped, every result would report 1 regardless of the entity. A
      // null entity throws NullReferenceException on the first read.
      return new AppSettingsDto
      {
         IsSoundSuspensionDisabled = entity.IsSoundSuspensionDisabled,
         SchemeMarkManuallySetIsVisible = entity.SchemeMarkManuallySetIsVisible,
         SchemeMarkManuallyBlockedIsVisible = entity.SchemeMarkManuallyBlockedIsVisible,
         SchemeMarkOperLockIsVisible = entity.SchemeMarkOperLockIsVisible,
         SchemeMarkHasTmProviderIsVisible = entity.SchemeMarkHasTmProviderIsVisible,
         SchemeMarkEmergencyDelockIsVisible = entity.SchemeMarkEmergencyDelockIsVisible,
         SchemeMarkAbnormalIsVisible = entity.SchemeMarkAbnormalIsVisible,
         SchemeMarkNormalOffForNonGroundingIsVisible = entity.SchemeMarkNormalOffForNonGroundingIsVisible,
         SchemeMarkNormalOffForGroundingIsVisible = entity.SchemeMarkNormalOffForGroundingIsVisible,
         SchemeMarkUnreliableStatusIsVisible = entity.SchemeMarkUnreliableStatusIsVisible,
         SchemeMarkAnalogManuallySetIsVisible = entity.SchemeMarkAnalogManuallySetIsVisible,
         SchemeMarkAnalogHasTmProviderIsVisible = entity.SchemeMarkAnalogHasTmProviderIsVisible,
         SchemeMarksScale = entity.SchemeMarksScale,
         SchemeUnackedStyle = entity.SchemeUnackedStyle,
         SchemeMarkOperLockStatus = entity.SchemeMarkOperLockStatus,
         IsSchemeGroundIndexVisible = entity.IsSchemeGroundIndexVisible,
         IsSchemeGroundAndGapAllowedForSwitches = entity.IsSchemeGroundAndGapAllowedForSwitches,
         IsSchemeGroundAllowedForCustomElements = entity.IsSchemeGroundAllowedForCustomElements,
         IsSchemeGroundAndGapVisibleInList = entity.IsSchemeGroundAndGapVisibleInList,
         IsSchemeGroundIndexObligatoryUnique = entity.IsSchemeGroundIndexObligatoryUnique,
         SchemeStartupLocation = entity.SchemeStartupLocation,
         SchemeMinScale = entity.SchemeMinScale,
         SchemeMaxScale = entity.SchemeMaxScale,
         SvgMinScale = entity.SvgMinScale,
         SvgMaxScale = entity.SvgMaxScale,
         SchemeFont = entity.SchemeFont,
         UseSchemeBoldValues = entity.UseSchemeBoldValues,
         UseSchemeRedValueImportance = entity.UseSchemeRedValueImportance,
         UseSchemeYellowValueImportance = entity.UseSchemeYellowValueImportance,
         SchemeAddTimestampToStream = entity.SchemeAddTimestampToStream,
         IsInputBreakerSwitchVisible = entity.IsInputBreakerSwitchVisible,
         IsSetTmTagBackdateVisible = entity.IsSetTmTagBackdateVisible,
         SchemeBreakerOilStyle = entity.SchemeBreakerOilStyle,
         SchemeBreakerVacuumStyle = entity.SchemeBreakerVacuumStyle,
         SchemeBreakerAirStyle = entity.SchemeBreakerAirStyle,
         SchemeBreakerCf6Style = entity.SchemeBreakerCf6Style,
         SchemeLoadBreakerStyle = entity.SchemeLoadBreakerStyle,
         SchemeLoadBreakerRegimeStyle = entity.SchemeLoadBreakerRegimeStyle,
         SchemeDisconnectorStyle = entity.SchemeDisconnectorStyle,
         SchemeDisconnectorRegimeStyle = entity.SchemeDisconnectorRegimeStyle,
         SchemeFuseDisconnectorStyle = entity.SchemeFuseDisconnectorStyle,
         SchemeGroundDisconnectorStyle = entity.SchemeGroundDisconnectorStyle,
         SchemeDrawoutStyle = entity.SchemeDrawoutStyle,
         SchemeValveStyle = entity.SchemeValveStyle,
         SchemeJunctionWeight = entity.SchemeJunctionWeight,
         SchemeBusBarWeight = entity.SchemeBusBarWeight,
         SchemeCableLineWeight = entity.SchemeCableLineWeight,
         SchemeAirLineWeight = entity.SchemeAirLineWeight,
         SchemeCommunicationLineWeight = entity.SchemeCommunicationLineWeight,
         SchemePipeLineWeight = entity.SchemePipeLineWeight,
         SchemeTransformerWeight = entity.SchemeTransformerWeight,
         SchemeEquipmentWeight = entity.SchemeEquipmentWeight,
         SchemeDeviceWeight = entity.SchemeDeviceWeight,
         SchemeAirLineStyle = entity.SchemeAirLineStyle,
         SchemeCableLineStyle = entity.SchemeCableLineStyle,
         SchemeCommunicationLineStyle = entity.SchemeCommunicationLineStyle,
         SchemePointBusBarStyle = entity.SchemePointBusBarStyle,
         UseExcelStatusColors = entity.UseExcelStatusColors,
         ColorExcelStatusOn = entity.ColorExcelStatusOn,
         ColorExcelStatusOff = entity.ColorExcelStatusOff,
         ColorExcelStatusUnreliable = entity.ColorExcelStatusUnreliable,
         UseExcelAnalogColors = entity.UseExcelAnalogColors,
         ColorExcelAnalogUnreliable = entity.ColorExcelAnalogUnreliable,
         ColorExcelAnalogAlarmAlert = entity.ColorExcelAnalogAlarmAlert,
         ColorExcelAnalogAlarmWarning = entity.ColorExcelAnalogAlarmWarning,
         CanSkipDocumentDeleteConfirmation = entity.CanSkipDocumentDeleteConfirmation,
         MapTileUrlFormat = entity.MapTileUrlFormat,
         MapGeocodeUrlFormat = entity.MapGeocodeUrlFormat,
         MapReverseGeocodeUrlFormat = entity.MapReverseGeocodeUrlFormat,
         MapMinZoomLevel = entity.MapMinZoomLevel,
         MapMaxZoomLevel = entity.MapMaxZoomLevel,
         MapKeepZoomWhenFocusing = entity.MapKeepZoomWhenFocusing,
         MapUseClustering = entity.MapUseClustering,
         MapClusteringMaxZoomLevel = entity.MapClusteringMaxZoomLevel,
         MapLayersOrder = entity.MapLayersOrder,
         MapUseLineAreaToHighlight = entity.MapUseLineAreaToHighlight,
         MapCopyright = entity.MapCopyright,
         MapId = entity.MapId,
         ShowDeprecatedMap = entity.ShowDeprecatedMap,
      };
   }
}
