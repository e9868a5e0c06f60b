/*
 * Paints a double reactor as one stroked path in Color. It has an open 320-degree arc, vertical
 * leads from the top and bottom edges that turn right at y=-4 and y=4 and end at x=11.5, and a
 * short lead on the left from x=-12 to the edge.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class ReactanceDouble : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
        public override int Height => 32;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => true;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            using (var path = new SKPath())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);

                // A start of -20 with a sweep of -320 leaves a 40-degree gap on the right, where
                // the horizontal leads end. Passing true starts this arc as its own contour, so no
                // line is drawn to it from the origin.
                path.ArcTo(Util.SquareInCenter(12), -20, -320, true);
                path.MoveTo(0, -16);
                path.LineTo(0, -4);
                path.LineTo(11.5f, -4);
                path.MoveTo(0, 16);
                path.LineTo(0, 4);
                path.LineTo(11.5f, 4);
                path.MoveTo(-12, 0);
                path.LineTo(-16, 0);
                canvas.DrawPath(path, paint);
            }
        }
    }
}
