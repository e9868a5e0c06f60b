/*
 * Draws a current transformer: a circle of radius 4 on a vertical lead reaching y ±8, with two
 * short strokes to its right. It allows mirroring, as CustomElement does, while the other symbols
 * in these files do not.
 */
using SkiaSharp;


namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class CurrentTransformer : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();
            
            paint.Color = Color;
            paint.IsStroke = true;

            UpdatePaintWeight(paint);

            canvas.DrawCircle(0, 0, 4, paint);
            
            // Each lead runs from the circle edge at radius 4 to the element's half-height of 8.
            canvas.DrawLine(0, -4, 0, -8, paint);
            canvas.DrawLine(0, 4, 0, 8, paint);
            
            // The side strokes run from x 4 to 7 at y ±2, inside the half-width of 8.
            canvas.DrawLine(4, -2, 7, -2, paint);
            canvas.DrawLine(4, 2, 7, 2, paint);
        }
    }
}
