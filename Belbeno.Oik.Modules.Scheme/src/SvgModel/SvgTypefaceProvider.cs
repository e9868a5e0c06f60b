/*
 * Supplies typefaces to the Svg.Skia renderer, ignoring the requested family and width, and passes
 * only bold and italic flags to FontUtil.
 */
using Svg.Skia;
using Svg.Skia.TypefaceProviders;
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.Model;

namespace Belbeno.Oik.Modules.Scheme.SvgModel 
{
    public class SvgTypefaceProvider : ITypefaceProvider
    {
        public SKTypeface FromFamilyName(string fontFamily, SKFontStyleWeight fontWeight, SKFontStyleWidth fontWidth, SKFontStyleSlant fontStyle)
        {
            // Only exactly Bold counts; SemiBold, Black or Oblique fall back to regular.
            bool bold = fontWeight == SKFontStyleWeight.Bold;
            bool italic = fontStyle == SKFontStyleSlant.Italic;

            return FontUtil.GetTypeface(bold, italic);
        }
    }
}
