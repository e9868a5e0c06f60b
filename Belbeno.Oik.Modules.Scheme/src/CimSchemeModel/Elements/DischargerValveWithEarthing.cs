/*
 * Draws a valve discharger with earthing: a centred rectangle, a lead from y -10 down to an arrow
 * gap, two horizontal bars, leads at both ends of the body, and an earth symbol at y 20.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerValveWithEarthing : Element, IXyElement, IDependableOnTopologyElement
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

            // h is 20 divided by 3, about 6.67, so the arrow gap and the first bar sit at about
            // 3.33 and the second bar at about 6.67.
            const float h = 20 / 3f;

            // The upper lead runs past the centre down to h/2, while in
            // DischargerCommonWithEarthing it stops at the centre.
            canvas.DrawLine(0, -10, 0, h / 2, paint);
            
            Draw.DrawDischargerGapArrowDown(canvas, 0, h / 2, paint);

            canvas.DrawLine(-4, h / 2, 4, h / 2, paint);
            canvas.DrawLine(-4, h, 4, h, paint);
            
            canvas.DrawLine(0, -16, 0, -10, paint);
            canvas.DrawLine(0, 16, 0, 10, paint);
            
            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
