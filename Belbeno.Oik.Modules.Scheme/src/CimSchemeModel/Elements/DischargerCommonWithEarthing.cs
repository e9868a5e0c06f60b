/*
 * Draws a common discharger with earthing: a centred rectangle, a lead from y -10 to an arrow gap
 * at the centre, leads at both ends of the body, and an earth symbol at y 20.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerCommonWithEarthing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 52;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);
            
            Draw.DrawRectInCenter(canvas, 4, 10, paint);
            
            canvas.DrawLine(0, -10, 0, 0, paint);
            
            Draw.DrawDischargerGapArrowDown(canvas, 0, 0, paint);

            // These leads join the body ends at y ±16 to the points at y ±10.
            canvas.DrawLine(0, -16, 0, -10, paint);
            canvas.DrawLine(0, 16, 0, 10, paint);
            
            // Continues the bottom lead from y 16 to the earth anchor at y 20.
            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
