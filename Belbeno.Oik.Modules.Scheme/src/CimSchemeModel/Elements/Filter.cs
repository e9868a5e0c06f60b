/*
 * Paints a filter symbol that cannot be rotated: a centered square from Draw.DrawSquareInCenter
 * with two small glyphs inside it, drawn as one path.
 */
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Filter : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            UpdatePaintWeight(p);
            Draw.DrawSquareInCenter(canvas, 8, p);
            using var path = new SKPath();
            path.MoveTo(-3, 3);
            path.LineTo(-3, -3);
            // Because forceMoveTo is false, a line joins (-3, -3) to the start of the arc. The
            // sweep of 359.99 degrees stops just short of a full turn, so the loop is nearly
            // closed.
            path.ArcTo(Square(-3, -1, 2), -90, 359.99f, false);
            // The second glyph starts a new subpath: an open shape from (1, 3) up to (1, -3),
            // across to (5, -3) and down to (5, 3).
            path.MoveTo(1, 3);
            path.LineTo(1, -3);
            path.LineTo(5, -3);
            path.LineTo(5, 3);
            canvas.DrawPath(path, p);
        }
    }
}
