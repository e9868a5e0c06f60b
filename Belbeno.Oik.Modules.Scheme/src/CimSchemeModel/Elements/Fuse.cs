/*
 * Paints a fuse as a rectangle from Draw.DrawRectInCenter, crossed by a vertical line spanning the
 * full 16-unit height from (0, -8) to (0, 8).
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Fuse : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            UpdatePaintWeight(p);
            Draw.DrawRectInCenter(canvas, 4, 8, p);
            canvas.DrawLine(0, -8, 0, 8, p);
        }
    }
}
