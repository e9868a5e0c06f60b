/*
 * Paints a section fork as a single V: two strokes from the top corners (-8, -8) and (8, -8) of
 * the 16 by 16 box meet at the center, leaving the lower half empty.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class ForkSection : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            using var path = new SKPath();
            UpdatePaintWeight(p);
            path.MoveTo(-8, -8);
            path.LineTo(0, 0);
            path.LineTo(8, -8);
            canvas.DrawPath(path, p);
        }
    }
}
