/*
 * Holds one user's interface settings as plain get/set properties, with a parameterless
 * constructor that sets the starting values; UserSettingsMapperExtensions copies every property
 * between this class and UserSettings.
 */
using AppBaseNs.DataPresentation;

namespace AppBaseNs.DataServices
{
	/// <summary>
	/// There is no validation: any value, including negative counts or sizes, is stored as given.
	/// </summary>
	public class UserSettingsDto
	{
		public SettingsTheme ThemeId { get; set; }
		/// <summary>
		/// The constructor gives this property no value, so a fresh instance keeps the default
		/// value of its type.
		/// </summary>
		public AfterLoginPolicy AfterLoginPolicy { get; set; }
		public bool UseSound { get; set; }
		public SettingsToastType ToastTypeForLinux { get; set; }
		public SettingsGridFontFamily GridFontFamily { get; set; }
		public bool IsTablesTmAddrVisible { get; set; }
		public bool IsTablesTelecontrolFlagVisible { get; set; }
		public int DialogCountMax { get; set; }
		public bool IsSchemeTmAddrVisible { get; set; }
		public bool IsSchemeTmChangeTimeVisible { get; set; }
		public bool IsSchemeTmValueFlagsCompactForm { get; set; }
		public bool CanSkipSwitchStatusManuallyConfirmation { get; set; }
		public bool LeaveTmStatusWindowOpenAfterTelecontrol { get; set; }
		/// <summary>
		/// Scheme and SVG telemetry each have a pair of settings, one of type
		/// SettingsTelemetryUpdateFrequency and one of type SettingsTelemetryInfoUpdateFrequency,
		/// and each is set on its own.
		/// </summary>
		public SettingsTelemetryUpdateFrequency SchemeTelemetryUpdateFrequency { get; set; }
		public SettingsTelemetryInfoUpdateFrequency SchemeTelemetryInfoUpdateFrequency { get; set; }
		public SettingsTelemetryUpdateFrequency SvgTelemetryUpdateFrequency { get; set; }
		public SettingsTelemetryInfoUpdateFrequency SvgTelemetryInfoUpdateFrequency { get; set; }
		public bool IsSchemeDeferredTelemetryInfoUpdate { get; set; }
		public bool PreferSvgPerformanceOverQuality { get; set; }
		public int SchemeNavigatorMaxWidth { get; set; }
		public int SchemeNavigatorMaxHeight { get; set; }
		public SettingsCornerLocation SchemeNavigatorLocation { get; set; }
		public bool IsSchemeNavigatorVisibleByDefault { get; set; }
		/// <summary>
		/// The constructor sets these two strings to string.Empty, so a fresh instance does not
		/// hold null here; a mapped instance can, because MapToDto assigns the entity's value over
		/// it.
		/// </summary>
		public string SchemeOpenPngCustomCommandText { get; set; }
		public string SchemeOpenPngCustomCommandTitle { get; set; }
		public SettingsDocumentsTagsOrder DocumentsTagsOrder { get; set; }
		public bool IsCalcScriptLogAllowed { get; set; }
		public int ExcelVisibleColumnsCount { get; set; }
		public int ExcelVisibleRowsCount { get; set; }
		public SettingsTelemetryUpdateFrequency ExcelDashboardTelemetryUpdateFrequency { get; set; }
		public bool AlertsAutoOpen { get; set; }
		public bool AlertsAutoFilter { get; set; }
		public bool AlertsAutoOpenMainScheme { get; set; }
		public bool AlertsEventsAutoScroll { get; set; }
		public SettingsMonitorEventCountMax MonitorEventCountMax { get; set; }
		public SettingsMonitorEventPreloadRecent MonitorEventPreloadRecent { get; set; }
		public bool AlertsAskForTmTagBlockReason { get; set; }
		public SettingsEventsArchiveDefaultStartTime EventsArchiveDefaultStartTime { get; set; }

		/// <summary>
		/// Sets every property except AfterLoginPolicy; an object initializer, as in MapToDto, runs
		/// after this body and replaces whatever it assigns.
		/// </summary>
		public UserSettingsDto()
		{
			ThemeId = SettingsTheme.Light;
			UseSound = true;
			ToastTypeForLinux = SettingsToastType.System;
			GridFontFamily = SettingsGridFontFamily.RobotoMono;
			IsTablesTmAddrVisible = false;
			IsTablesTelecontrolFlagVisible = false;
			DialogCountMax = 1;
			IsSchemeTmAddrVisible = false;
			IsSchemeTmChangeTimeVisible = true;
            IsSchemeTmValueFlagsCompactForm = false;
            CanSkipSwitchStatusManuallyConfirmation = false;
            LeaveTmStatusWindowOpenAfterTelecontrol = false;
			// Scheme and SVG telemetry both start at Once1Second for values and Never for info
			// updates, and the Excel dashboard also starts at Once1Second.
			SchemeTelemetryUpdateFrequency = SettingsTelemetryUpdateFrequency.Once1Second;
			SchemeTelemetryInfoUpdateFrequency = SettingsTelemetryInfoUpdateFrequency.Never;
            SvgTelemetryUpdateFrequency = SettingsTelemetryUpdateFrequency.Once1Second;
			SvgTelemetryInfoUpdateFrequency = SettingsTelemetryInfoUpdateFrequency.Never;
			IsSchemeDeferredTelemetryInfoUpdate = false;
			PreferSvgPerformanceOverQuality = false;
			IsSchemeNavigatorVisibleByDefault = false;
			SchemeNavigatorLocation = SettingsCornerLocation.BottomRight;
			// The navigator starts hidden, placed in the bottom-right corner, with a maximum of
			// 500 wide by 300 high.
			SchemeNavigatorMaxWidth = 500;
			SchemeNavigatorMaxHeight = 300;
			SchemeOpenPngCustomCommandText = string.Empty;
			SchemeOpenPngCustomCommandTitle = string.Empty;
            DocumentsTagsOrder = SettingsDocumentsTagsOrder.Alphabet;
            IsCalcScriptLogAllowed = false;
			ExcelVisibleColumnsCount = 0;
			ExcelVisibleRowsCount = 0;
			ExcelDashboardTelemetryUpdateFrequency = SettingsTelemetryUpdateFrequency.Once1Second;
			AlertsAutoOpen = false;
			AlertsAutoFilter = false;
			AlertsAutoOpenMainScheme = false;
			AlertsEventsAutoScroll = false;
			MonitorEventCountMax = SettingsMonitorEventCountMax.V5000;
			MonitorEventPreloadRecent = SettingsMonitorEventPreloadRecent.None;
			// Among the alert settings only AlertsAskForTmTagBlockReason starts true; the
			// automatic open, filter, main-scheme and scroll options start false.
			AlertsAskForTmTagBlockReason = true;
			EventsArchiveDefaultStartTime = SettingsEventsArchiveDefaultStartTime.Yesterday;
		}
	}
}
