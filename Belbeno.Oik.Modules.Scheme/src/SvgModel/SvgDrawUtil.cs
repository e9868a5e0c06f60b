/*
 * Holds one shared opaque SkiaSharp color (255, 190, 0) as a static read-only field; the
 * three-argument constructor leaves alpha at 255.
 */
using Svg;
using Svg.FilterEffects;
using Svg.Pathing;
using Svg.Transforms;
using System.Diagnostics.CodeAnalysis;

namespace Belbeno.Oik.Modules.Scheme.SvgModel 
{
    public static class SvgDrawUtil
    {
        public static readonly SkiaSharp.SKColor ColorDateTime = new SkiaSharp.SKColor(
            red: 255, 
            green: 190, 
            blue: 0);
    }
}
