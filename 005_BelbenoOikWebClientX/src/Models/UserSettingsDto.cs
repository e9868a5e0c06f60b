namespace Belbeno.Oik.Web.ClientX.Models;

/// <summary>
/// The signed-in user's settings as the API keeps them (JSON with these names); missing ones keep
/// these defaults.
/// </summary>
public class UserSettingsDto
{
    public SettingsTheme ThemeId { get; set; } = SettingsTheme.Light;
    public bool UseSound { get; set; } = true;
    public SettingsGridFontFamily GridFontFamily { get; set; }
    public bool IsTablesTelecontrolFlagVisible { get; set; } = true;
    public bool IsSchemeTmAddrVisible { get; set; }
    public bool IsSchemeTmChangeTimeVisible { get; set; }
    public bool CanSkipSwitchStatusManuallyConfirmation { get; set; }
    public SettingsTelemetryUpdateFrequency SchemeTelemetryUpdateFrequency { get; set; }
    public SettingsTelemetryUpdateFrequency SchemeTelemetryInfoUpdateFrequency { get; set; }
    public bool IsSchemeDeferredTelemetryInfoUpdate { get; set; }
    public bool IsCalcScriptLogAllowed { get; set; }
    public bool AlertsAskForTmTagBlockReason { get; set; }
}
