/*
 * Defines a bus bar drawn as a 5-pixel line between its end points. It has no fixed size and
 * allows no rotation or mirroring.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class BusBar : Element, IDependableOnTopologyElement
    {
        public override int Width => 0;
        public override int Height => 0;
        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled { get { return false; } }

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.StrokeWidth = 5;
                // The line lines up with the end points only when the canvas origin sits at
                // (X1,Y1).
                canvas.DrawLine(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }
    }
}
