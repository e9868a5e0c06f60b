namespace Belbeno.Oik.Web.ClientX.Models;

public static class SettingsExtensions
{
    /// <summary>
    /// Converts a percent-valued enum to a factor, e.g. a member whose value is 150 gives 1.5f; the
    /// division is in float so fractions are kept.
    /// </summary>
    public static float GetScale(this SettingsSchemeMarksScale scale)
    {
        return (int)scale / 100f;
    }

    /// <summary>
    /// Only the two blinking background styles count; every other style is static.
    /// </summary>
    public static bool IsBlinking(this SettingsSchemeUnackedStyle style)
    {
        return style is
            SettingsSchemeUnackedStyle.BlinkingRedBackground or
            SettingsSchemeUnackedStyle.BlinkingYellowBackground;
    }
}
