/*
 * Draws an arc discharger as two open strokes. Each stroke runs from an end at y ±8 toward the
 * centre, stops 2 units short, then bends 2 units right and 2 units back out, which leaves a gap
 * between y -2 and 2.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerArc : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();

            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            path.MoveTo(0, -8);
            path.LineTo(0, -2);
            path.LineTo(2, -4);
            
            // MoveTo starts a separate contour, so the two halves are not joined across the gap.
            path.MoveTo(0, 8);
            path.LineTo(0, 2);
            path.LineTo(2, 4);

            canvas.DrawPath(path, paint);
        }
    }
}
