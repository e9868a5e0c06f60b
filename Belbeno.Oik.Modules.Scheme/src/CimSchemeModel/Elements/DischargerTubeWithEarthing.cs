/*
 * Draws a tube discharger with earthing: two gaps centred at y -8 and 8, a rectangle over the
 * lower one, and a lead from y 16 to an earth symbol at y 20.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DischargerTubeWithEarthing : Element, IXyElement, IDependableOnTopologyElement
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
            
            Draw.DrawDischargerGap(canvas, 0, -8, paint);
            Draw.DrawDischargerGap(canvas, 0, 8, paint);
            
            // The rectangle is given by its corners and spans x -4 to 4 and y 0 to 16, the lower
            // half of the body around the second gap.
            Draw.DrawRectWithCoords(canvas, -4, 0, 4, 16, paint);
            
            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
