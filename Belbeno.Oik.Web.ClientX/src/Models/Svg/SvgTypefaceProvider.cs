using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;
using Svg.Skia.TypefaceProviders;

namespace Belbeno.Oik.Web.ClientX.Models.Svg;

/// <summary>
/// Gives SVG text the scheme's default font; only exact Bold and Italic map to styled faces.
/// </summary>
public class SvgTypefaceProvider : ITypefaceProvider
{
    public SKTypeface FromFamilyName(string fontFamily, SKFontStyleWeight fontWeight, SKFontStyleWidth fontWidth,
        SKFontStyleSlant fontStyle) =>
        FontUtil.GetTypeface(fontWeight == SKFontStyleWeight.Bold, fontStyle == SKFontStyleSlant.Italic);
}
