/*
 * Loads TrueType fonts embedded in the assembly that defines Infrastructure into a name-keyed
 * cache, installs a RichTextKit font mapper, and keeps four default typefaces (regular, bold,
 * italic, bold italic) in static fields. Initialize runs these steps in order, so embedded fonts
 * are cached before SetupDefaultFont can choose them with isEmbeddedFont set. GetTypeface then
 * returns one of the four fields, both to direct callers and to RichTextKit through
 * RichTextKitFontMapper. All state is static and shared by the process, and the typeface fields
 * stay null until SetupDefaultFont has run.
 */
using AppBaseNs.InfrastructureNs;
using Topten.RichTextKit;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Загрузчик встроенных шрифтов и установщик шрифта по-умолчанию.
/// </summary>
public static class FontUtil
{
    /// <summary>
    /// Загруженные встроенные шрифты.
    /// </summary>
    private static readonly Dictionary<string, SKTypeface> Typefaces = new();

    /// <summary>
    /// Широко используемый шрифт.
    /// </summary>
    private static SKTypeface _defaultTypefaceRegular;
    
    /// <summary>
    /// Жирный шрифт.
    /// </summary>
    private static SKTypeface _defaultTypefaceBold;

    /// <summary>
    /// Курсивный шрифт.
    /// </summary>
    private static SKTypeface _defaultTypefaceItalic;

    /// <summary>
    /// Курсивный, жирный шрифт.
    /// </summary>
    private static SKTypeface _defaultTypefaceBoldItalic;

    /// <summary>
    /// Инициализация шрифтов.
    /// </summary>
    public static void Initialize()
    {
        // Once the cache holds at least one font, later calls return without loading anything.
        LoadEmbeddedFonts();
        RegisterRichTextKitFont();
        // The default arguments select the system Arial family; calling SetupDefaultFont again
        // switches the shared typefaces to another family or to an embedded one.
        SetupDefaultFont();
    }

    /// <summary>
    /// Настройка типографии по-умолчанию.
    /// </summary>
    /// <param name="fontFamily"></param>
    /// <param name="isEmbeddedFont"></param>
    public static void SetupDefaultFont(string fontFamily = "Arial", bool isEmbeddedFont = false)
    {
        DefaultFontFamily = fontFamily;
        // With isEmbeddedFont set, each style is looked up by the family plus a suffix, so family
        // Sample uses Sample-Regular, Sample-Bold, Sample-Italic and Sample-BoldItalic; otherwise
        // Skia resolves each style from installed families.
        _defaultTypefaceRegular = isEmbeddedFont
            ? GetEmbeddedTypeface($"{fontFamily}-Regular")
            : SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                SKFontStyleSlant.Upright);
        _defaultTypefaceBold = isEmbeddedFont
            ? GetEmbeddedTypeface($"{fontFamily}-Bold")
            : SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal,
                SKFontStyleSlant.Upright);
        _defaultTypefaceItalic = isEmbeddedFont
            ? GetEmbeddedTypeface($"{fontFamily}-Italic")
            : SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                SKFontStyleSlant.Italic);
        _defaultTypefaceBoldItalic = isEmbeddedFont
            ? GetEmbeddedTypeface($"{fontFamily}-BoldItalic")
            : SKTypeface.FromFamilyName(fontFamily, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal,
                SKFontStyleSlant.Italic);
    }

    public static string DefaultFontFamily = string.Empty;

    /// <summary>
    /// Возвращает шрифт.
    /// </summary>
    /// <param name="isBold">Требуется жирность.</param>
    /// <param name="isItalic">Требуется курсивность.</param>
    /// <returns>Тайпфейс.</returns>
    public static SKTypeface GetTypeface(bool isBold = false, bool isItalic = false)
    {
        // The combined case has to be tested first, because the isBold branch below would
        // otherwise catch bold italic requests.
        if (isBold && isItalic)
        {
            return _defaultTypefaceBoldItalic;
        }

        if (isBold)
        {
            return _defaultTypefaceBold;
        }

        if (isItalic)
        {
            return _defaultTypefaceItalic;
        }

        return _defaultTypefaceRegular;
    }

    /// <summary>
    /// Возвращает встроенный шрифт по имени.
    /// </summary>
    /// <param name="name">Имя шрифта.</param>
    /// <returns>Тайпфейс.</returns>
    private static SKTypeface GetEmbeddedTypeface(string name)
    {
        if (!Typefaces.TryGetValue(name, out SKTypeface value))
        {
            // A missing key yields Skia's default typeface rather than null, so any style of an
            // embedded family may be absent without breaking drawing.
            return SKTypeface.Default;
        }

        return value;
    }

    /// <summary>
    /// Загружает встроенные шрифты.
    /// </summary>
    private static void LoadEmbeddedFonts()
    {
        if (Typefaces.Count > 0)
        {
            return;
        }

        var assembly = typeof(Infrastructure).Assembly;
        foreach (var resourceName in assembly.GetManifestResourceNames())
        {
            if (!resourceName.EndsWith(".ttf"))
            {
                continue;
            }

            using var resourceStream = assembly.GetManifestResourceStream(resourceName);
            if (resourceStream == null)
            {
                continue;
            }

            // The key is the dot-separated segment before the extension: Fonts.Sample-Bold.ttf
            // becomes Sample-Bold. Dictionary.Add throws if two resources produce the same key.
            var names = resourceName.Split('.');
            Typefaces.Add(names[names.Length - 2], SKTypeface.FromStream(resourceStream));
        }
    }

    /// <summary>
    /// Регистрирует шрифт для <see href="https://github.com/toptensoftware/RichTextKit/">RichTextKit</see>.
    /// </summary>
    private static void RegisterRichTextKitFont() => FontMapper.Default = new RichTextKitFontMapper();
}

/// <summary>
/// Маппер шрифтов для <see href="https://github.com/toptensoftware/RichTextKit/">RichTextKit</see>.
/// </summary>
public class RichTextKitFontMapper : FontMapper
{
    public override SKTypeface TypefaceFromStyle(IStyle style, bool ignoreFontVariants)
    {
        // Only a weight of exactly 700 selects bold, so 600 or 800 map to the regular face; the
        // style's font family and ignoreFontVariants are not consulted.
        return FontUtil.GetTypeface(style.FontWeight == 700, style.FontItalic);
    }
}
