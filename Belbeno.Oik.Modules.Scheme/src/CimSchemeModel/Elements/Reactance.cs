/*
 * Paints a reactor symbol as one stroked path in the element's Color. A lead runs from the top
 * edge down to y=-9, then a 270-degree arc in the Util.SquareInCenter(9) square starts at -90
 * degrees, and a lead continues through the origin to the bottom edge at y=16.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Reactance : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 18;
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
                
                path.MoveTo(0, -16);
                path.LineTo(0, -9);
                // Passing false joins the arc to the lead with a line instead of starting a new
                // contour, so the symbol stays one connected stroke.
                path.ArcTo(Util.SquareInCenter(9), -90, 270, false);
                path.LineTo(0, 0);
                path.LineTo(0, 16);
                canvas.DrawPath(path, paint);
            }
        }
    }
}
