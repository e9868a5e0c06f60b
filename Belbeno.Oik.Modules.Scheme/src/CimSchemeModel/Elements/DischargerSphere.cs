/*
 * Draws a sphere discharger as two circles of radius 2 centred at y -4 and 4, which leaves a gap
 * between y -2 and 2, with a lead from each end.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerSphere : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 4;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);
            
            canvas.DrawCircle(0, -4, 2, paint);
            canvas.DrawCircle(0, 4, 2, paint);
            
            // The leads stop at y ±6, the outer edge of each circle: centre 4 plus radius 2.
            canvas.DrawLine(0, -8, 0, -6, paint);
            canvas.DrawLine(0, 8, 0, 6, paint);
        }
    }
}
