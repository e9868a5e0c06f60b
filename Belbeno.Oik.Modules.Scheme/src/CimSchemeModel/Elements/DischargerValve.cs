/*
 * Draws a valve discharger: a gap at y -8, a rectangle from (-4, 0) to (4, 12) crossed by two
 * horizontal bars, and a lead from the bottom of the rectangle to the body end at y 16.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerValve : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 8;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);
            
            Draw.DrawDischargerGap(canvas, 0, -8, paint);
            Draw.DrawRectWithCoords(canvas, -4, 0, 4, 12, paint);
            
            // The bars at y 4 and 8 split the 12-unit rectangle into three bands of 4 units each.
            canvas.DrawLine(-4, 4, 4, 4, paint);
            canvas.DrawLine(-4, 8, 4, 8, paint);
            
            canvas.DrawLine(0, 12, 0, 16, paint);
        }
    }
}
