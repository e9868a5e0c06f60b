/*
 * Shared colour for the timestamp drawn on exported scene images.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Svg
{
    public static class SvgDrawUtil
    {
        public static readonly SKColor ColorDateTime = new SKColor(255, 190, 0);
    }
}
