/*
 * GetScale reads the enum's numeric value as a percentage, so an underlying value of 150 gives
 * 1.5f; IsBlinking is true for both blinking styles.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataPresentation;

public static class SettingsExtensions
{
    public static float GetScale(this SettingsSchemeMarksScale scale)
    {
        return (int)scale / 100f;
    }

    public static bool IsBlinking(this SettingsSchemeUnackedStyle style)
    {
        return style is SettingsSchemeUnackedStyle.Blinking or SettingsSchemeUnackedStyle.BlinkingWithFrame;
    }
}
