/*
 * Converts scheme colors between a WPF Color and hex text using SkiaSharp's parser. Text that
 * fails to parse becomes Transparent, and Format drops the alpha part when the color is fully
 * opaque.
 */
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.WPF;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

public static class SchemeCustomizationColorUtil
{
    public static bool TryParse(string? color, out Color result)
    {
        // Null or blank text is rejected before parsing, and surrounding spaces are trimmed.
        if (!string.IsNullOrWhiteSpace(color) && SKColor.TryParse(color.Trim(), out var parsed))
        {
            result = parsed.ToColor();
            return true;
        }

        result = Colors.Transparent;
        return false;
    }

    public static Color Parse(string? color) => TryParse(color, out var result) ? result : Colors.Transparent;

    /// <summary>
    /// Colors.Red (A=255) gives "#FF0000". The same red with A=128 gives "#80FF0000".
    /// </summary>
    public static string Format(Color color) => color is { A: 255 }
        ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
        : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
}
