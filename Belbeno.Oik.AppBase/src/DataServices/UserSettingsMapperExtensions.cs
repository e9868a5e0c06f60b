/*
 * Copies user settings both ways between the UserSettingsDto transfer object and the UserSettings
 * entity, assigning each of the DTO's 38 properties by name with no conversion or checks. Because
 * both directions list the same properties, these values survive a trip from entity to DTO and
 * back unchanged. A property added to either class must be added to both methods, or after mapping
 * it is left at whatever the target class starts with.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices
{
	/// <summary>
	/// Both methods build a fresh object on each call and only read the source, never changing it.
	/// </summary>
	public static class UserSettingsMapperExtensions
	{
		/// <summary>
		/// A null dto fails at the first property read with a NullReferenceException, because the
		/// method has no null check and an extension method can be called on null.
		/// </summary>
		public static UserSettings MapToEntity(this UserSettingsDto dto)
		{
			// The entity is created with its own parameterless constructor and then every DTO
			// property is assigned over it; reference-typed values such as the two command strings
			// are assigned as references, so both objects hold the same string instances.
			return new UserSettings()
			{
				ThemeId = dto.ThemeId,
				AfterLoginPolicy = dto.AfterLoginPolicy,
				UseSound = dto.UseSound,
				ToastTypeForLinux = dto.ToastTypeForLinux,
				GridFontFamily = dto.GridFontFamily,
				IsTablesTmAddrVisible = dto.IsTablesTmAddrVisible,
				IsTablesTelecontrolFlagVisible = dto.IsTablesTelecontrolFlagVisible,
				DialogCountMax = dto.DialogCountMax,
				IsSchemeTmAddrVisible = dto.IsSchemeTmAddrVisible,
				IsSchemeTmChangeTimeVisible = dto.IsSchemeTmChangeTimeVisible,
                IsSchemeTmValueFlagsCompactForm = dto.IsSchemeTmValueFlagsCompactForm,
                CanSkipSwitchStatusManuallyConfirmation = dto.CanSkipSwitchStatusManuallyConfirmation,
                LeaveTmStatusWindowOpenAfterTelecontrol = dto.LeaveTmStatusWindowOpenAfterTelecontrol,
				SchemeTelemetryUpdateFrequency = dto.SchemeTelemetryUpdateFrequency,
				SchemeTelemetryInfoUpdateFrequency = dto.SchemeTelemetryInfoUpdateFrequency,
                SvgTelemetryUpdateFrequency = dto.SvgTelemetryUpdateFrequency,
				SvgTelemetryInfoUpdateFrequency = dto.SvgTelemetryInfoUpdateFrequency,
				IsSchemeDeferredTelemetryInfoUpdate = dto.IsSchemeDeferredTelemetryInfoUpdate,
				PreferSvgPerformanceOverQuality = dto.PreferSvgPerformanceOverQuality,
				SchemeNavigatorMaxWidth = dto.SchemeNavigatorMaxWidth,
				SchemeNavigatorMaxHeight = dto.SchemeNavigatorMaxHeight,
				SchemeNavigatorLocation = dto.SchemeNavigatorLocation,
				IsSchemeNavigatorVisibleByDefault = dto.IsSchemeNavigatorVisibleByDefault,
				SchemeOpenPngCustomCommandText = dto.SchemeOpenPngCustomCommandText,
				SchemeOpenPngCustomCommandTitle = dto.SchemeOpenPngCustomCommandTitle,
				DocumentsTagsOrder = dto.DocumentsTagsOrder,
				IsCalcScriptLogAllowed = dto.IsCalcScriptLogAllowed,
				ExcelVisibleColumnsCount = dto.ExcelVisibleColumnsCount,
				ExcelVisibleRowsCount = dto.ExcelVisibleRowsCount,
				ExcelDashboardTelemetryUpdateFrequency = dto.ExcelDashboardTelemetryUpdateFrequency,
				AlertsAutoOpen = dto.AlertsAutoOpen,
				AlertsAutoFilter = dto.AlertsAutoFilter,
				AlertsAutoOpenMainScheme = dto.AlertsAutoOpenMainScheme,
				AlertsEventsAutoScroll = dto.AlertsEventsAutoScroll,
				MonitorEventCountMax = dto.MonitorEventCountMax,
				MonitorEventPreloadRecent = dto.MonitorEventPreloadRecent,
				AlertsAskForTmTagBlockReason = dto.AlertsAskForTmTagBlockReason,
				EventsArchiveDefaultStartTime = dto.EventsArchiveDefaultStartTime
			};
		}

		/// <summary>
		/// The reverse of MapToEntity, and it likewise throws a NullReferenceException when entity
		/// is null.
		/// </summary>
		public static UserSettingsDto MapToDto(this UserSettings entity)
		{
			// The UserSettingsDto constructor runs first and sets its defaults, then this
			// initializer overwrites all 38 properties, so none of those defaults reach the
			// result; for example, a null SchemeOpenPngCustomCommandText in the entity replaces
			// the constructor's string.Empty with null.
			return new UserSettingsDto()
			{
				ThemeId = entity.ThemeId,
				AfterLoginPolicy = entity.AfterLoginPolicy,
				UseSound = entity.UseSound,
				ToastTypeForLinux = entity.ToastTypeForLinux,
				GridFontFamily = entity.GridFontFamily,
				IsTablesTmAddrVisible = entity.IsTablesTmAddrVisible,
				IsTablesTelecontrolFlagVisible = entity.IsTablesTelecontrolFlagVisible,
				DialogCountMax = entity.DialogCountMax,
				IsSchemeTmAddrVisible = entity.IsSchemeTmAddrVisible,
				IsSchemeTmChangeTimeVisible = entity.IsSchemeTmChangeTimeVisible,
                IsSchemeTmValueFlagsCompactForm = entity.IsSchemeTmValueFlagsCompactForm,
                CanSkipSwitchStatusManuallyConfirmation = entity.CanSkipSwitchStatusManuallyConfirmation,
                LeaveTmStatusWindowOpenAfterTelecontrol = entity.LeaveTmStatusWindowOpenAfterTelecontrol,
				SchemeTelemetryUpdateFrequency = entity.SchemeTelemetryUpdateFrequency,
				SchemeTelemetryInfoUpdateFrequency = entity.SchemeTelemetryInfoUpdateFrequency,
                SvgTelemetryUpdateFrequency = entity.SvgTelemetryUpdateFrequency,
				SvgTelemetryInfoUpdateFrequency = entity.SvgTelemetryInfoUpdateFrequency,
				IsSchemeDeferredTelemetryInfoUpdate = entity.IsSchemeDeferredTelemetryInfoUpdate,
				PreferSvgPerformanceOverQuality = entity.PreferSvgPerformanceOverQuality,
				SchemeNavigatorMaxWidth = entity.SchemeNavigatorMaxWidth,
				SchemeNavigatorMaxHeight = entity.SchemeNavigatorMaxHeight,
				SchemeNavigatorLocation = entity.SchemeNavigatorLocation,
				IsSchemeNavigatorVisibleByDefault = entity.IsSchemeNavigatorVisibleByDefault,
				SchemeOpenPngCustomCommandText = entity.SchemeOpenPngCustomCommandText,
				SchemeOpenPngCustomCommandTitle = entity.SchemeOpenPngCustomCommandTitle,
				DocumentsTagsOrder = entity.DocumentsTagsOrder,
				IsCalcScriptLogAllowed = entity.IsCalcScriptLogAllowed,
				ExcelVisibleColumnsCount = entity.ExcelVisibleColumnsCount,
				ExcelVisibleRowsCount = entity.ExcelVisibleRowsCount,
				ExcelDashboardTelemetryUpdateFrequency = entity.ExcelDashboardTelemetryUpdateFrequency,
				AlertsAutoOpen = entity.AlertsAutoOpen,
				AlertsAutoFilter = entity.AlertsAutoFilter,
				AlertsAutoOpenMainScheme = entity.AlertsAutoOpenMainScheme,
				AlertsEventsAutoScroll = entity.AlertsEventsAutoScroll,
				MonitorEventCountMax = entity.MonitorEventCountMax,
				MonitorEventPreloadRecent = entity.MonitorEventPreloadRecent,
				AlertsAskForTmTagBlockReason = entity.AlertsAskForTmTagBlockReason,
				EventsArchiveDefaultStartTime = entity.EventsArchiveDefaultStartTime
			};
		}
	}
}
