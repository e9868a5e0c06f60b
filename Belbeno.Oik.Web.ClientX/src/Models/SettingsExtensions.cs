/*
 * Extension methods that turn settings enum values into what the UI uses: a scale factor, a
 * blinking flag, a theme check and a CSS font family.
 */
namespace Belbeno.Oik.Web.ClientX.Models;

public static class SettingsExtensions
{
    public static float GetScale(this SettingsSchemeMarksScale scale)
    {
        // The enum's integer is read as a percentage; float division keeps fractions, e.g. 150
        // gives 1.5f and 75 gives 0.75f.
        return (int)scale / 100f;
    }

    public static bool IsBlinking(this SettingsSchemeUnackedStyle style)
    {
        // Only the two blinking background styles return true; every other style counts as steady.
        return style is
            SettingsSchemeUnackedStyle.BlinkingRedBackground or
            SettingsSchemeUnackedStyle.BlinkingYellowBackground;
    }

    /// <summary>The light themes (the page's light styles apply).</summary>
    public static bool IsLightSubset(this SettingsTheme theme) => theme != SettingsTheme.Dark;

    /// <summary>The CSS font family of the grids' font.</summary>
    public static string GetFontFamily(this SettingsGridFontFamily fontFamily) => fontFamily switch
    {
        SettingsGridFontFamily.RobotoMono => "'Roboto Mono', monospace",
        SettingsGridFontFamily.Consolas => "Consolas, monospace",
        SettingsGridFontFamily.CourierNew => "'Courier New', monospace",
        _ => "Roboto, sans-serif",
    };
}
