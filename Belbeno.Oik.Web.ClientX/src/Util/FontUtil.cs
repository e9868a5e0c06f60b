using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Util;

/// <summary>
/// The scheme's default font: the family the global settings choose, in its four styles.
/// </summary>
public static class FontUtil
{
    private static SKTypeface? _regular;
    private static SKTypeface? _bold;
    private static SKTypeface? _italic;
    private static SKTypeface? _boldItalic;

    public static string DefaultFontFamily { get; private set; } = "Arial";

    public static void SetupDefaultFont(string fontFamily = "Arial")
    {
        DefaultFontFamily = fontFamily;
        // The typefaces are made when a scheme first draws text (GetTypeface), not when the settings name the family.
        _regular = null;
    }

    private static void CreateTypefaces()
    {
        _regular = Create(SKFontStyleWeight.Normal, SKFontStyleSlant.Upright);
        _bold = Create(SKFontStyleWeight.Bold, SKFontStyleSlant.Upright);
        _italic = Create(SKFontStyleWeight.Normal, SKFontStyleSlant.Italic);
        _boldItalic = Create(SKFontStyleWeight.Bold, SKFontStyleSlant.Italic);
    }

    public static SKTypeface GetTypeface(bool bold = false, bool italic = false)
    {
        if (_regular is null)
        {
            CreateTypefaces();
        }
        return (bold, italic) switch
        {
            (true, true) => _boldItalic!,
            (true, false) => _bold!,
            (false, true) => _italic!,
            _ => _regular!,
        };
    }

    /// <summary>
    /// SVG text is drawn in the scheme's default font.
    /// </summary>
    public static void RegisterSvgTypeface(global::Svg.Skia.SKSvg svg) =>
        svg.Settings.TypefaceProviders.Insert(0, new Belbeno.Oik.Web.ClientX.Models.Svg.SvgTypefaceProvider());

    private static SKTypeface Create(SKFontStyleWeight weight, SKFontStyleSlant slant) =>
        SKTypeface.FromFamilyName(DefaultFontFamily, weight, SKFontStyleWidth.Normal, slant) ?? SKTypeface.Default;
}
