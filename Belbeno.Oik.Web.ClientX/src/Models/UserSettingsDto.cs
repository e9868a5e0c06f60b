/*
 * Holds one user's display, sound, scheme, script-log and alert settings as plain settable
 * properties; the initializers give the values a new object starts with.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

/// <summary>
/// The signed-in user's settings as the API keeps them (JSON with these names); missing ones keep
/// these defaults.
/// </summary>
public class UserSettingsDto
{
    public SettingsTheme ThemeId { get; set; } = SettingsTheme.Light;
    public bool UseSound { get; set; } = true;
    /// <summary>
    /// Properties without an initializer start at their type's default: false for the bools and the
    /// zero member for the enums.
    /// </summary>
    public SettingsGridFontFamily GridFontFamily { get; set; }
    public bool IsTablesTelecontrolFlagVisible { get; set; } = true;
    public bool IsSchemeTmAddrVisible { get; set; }
    public bool IsSchemeTmChangeTimeVisible { get; set; }
    public bool CanSkipSwitchStatusManuallyConfirmation { get; set; }
    public SettingsTelemetryUpdateFrequency SchemeTelemetryUpdateFrequency { get; set; }
    public SettingsTelemetryInfoUpdateFrequency SchemeTelemetryInfoUpdateFrequency { get; set; }
    public bool IsSchemeNavigatorVisibleByDefault { get; set; }
    public SettingsCornerLocation SchemeNavigatorLocation { get; set; } = SettingsCornerLocation.BottomRight;
    /// <summary>
    /// The navigator's size limits start at 500 wide and 300 high.
    /// </summary>
    public int SchemeNavigatorMaxWidth { get; set; } = 500;
    public int SchemeNavigatorMaxHeight { get; set; } = 300;
    public bool IsSchemeDeferredTelemetryInfoUpdate { get; set; }
    public bool IsCalcScriptLogAllowed { get; set; }
    public bool AlertsAskForTmTagBlockReason { get; set; }
}
