/*
 * Defines a line element drawn as a 3-pixel stroke between its end points. It has no fixed size
 * and allows no rotation or mirroring.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class AirLine : Element, IDependableOnTopologyElement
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
                paint.StrokeWidth = 3;
                // The line starts at the origin and runs by (X2-X1, Y2-Y1). It covers X1,Y1 to
                // X2,Y2 only when the canvas origin sits at (X1,Y1).
                canvas.DrawLine(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }
    }
}
