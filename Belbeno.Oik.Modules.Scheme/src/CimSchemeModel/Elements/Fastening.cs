/*
 * Paints a fastening mark as one open arc in a 16 by 8 box; unlike most elements here, it can be
 * mirrored as well as rotated.
 */
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Fastening : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 8;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, IsStroke = true };
            UpdatePaintWeight(p);
            using var path = new SKPath();
            path.MoveTo(0, 0);
            // The arc starts at 180 degrees and sweeps back 180 degrees. Because forceMoveTo is
            // false, a straight segment joins (0, 0) to the arc's start if the two points differ.
            path.ArcTo(Square(4, 0, 4), 180, -180, false);
            canvas.DrawPath(path, p);
        }
    }
}
