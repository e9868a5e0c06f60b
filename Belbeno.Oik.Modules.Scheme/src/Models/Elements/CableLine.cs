/*
 * Defines a cable line drawn as a dashed line between its end points. It has no fixed size and
 * allows no rotation or mirroring.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class CableLine : Element, IDependableOnTopologyElement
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
                // Dashes are 6 units on and 3 off, starting with a dash at the origin. The stroke
                // width stays at the paint default.
                paint.PathEffect = SKPathEffect.CreateDash(new float[] { 6, 3 }, 0);
                canvas.DrawLine(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }
    }
}
