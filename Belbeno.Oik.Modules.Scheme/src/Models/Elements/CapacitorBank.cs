/*
 * Defines a rotatable capacitor bank symbol, stroked in the element color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    // Конденсаторная батарея
    public class CapacitorBank : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 24;
        public override int Height => 32;
        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled { get { return false; } }

        public override void Paint(SKCanvas canvas)
        {
            using (SKPath path = new SKPath())
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                // A lead runs from (0,-16) to the apex at (0,-8). A triangle then opens downward
                // to a base from -12 to 12 at y=12 and returns to the apex. Two plates 8 units
                // wide sit inside it at y=4 and y=8. The drawing spans y from -16 to 12 within the
                // 32-unit height.
                path.MoveTo(0, -16);
                path.LineTo(0, -8);
                path.LineTo(-12, 12);
                path.LineTo(12, 12);
                path.LineTo(0, -8);
                canvas.DrawPath(path, paint);
                canvas.DrawLine(-4, 8, 4, 8, paint);
                canvas.DrawLine(-4, 4, 4, 4, paint);
            }
        }
    }
}
