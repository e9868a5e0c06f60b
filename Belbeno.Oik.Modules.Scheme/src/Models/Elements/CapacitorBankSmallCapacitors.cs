/*
 * Defines a rotatable 24 by 32 capacitor bank symbol, laid out like the big-capacitor variant but
 * smaller. A lead runs from (0,-16) down to the apex at (0,-8), and capacitor signs sit on both
 * sides and the base, all stroked as one path.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    // Конденсаторная батарея присоединения БСВ из малых конденсаторов
    public class CapacitorBankSmallCapacitors : Element, IXyElement, IDependableOnTopologyElement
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
                path.MoveTo(0, -16);
                path.LineTo(0, -8);

                // Left leg: it runs from the apex to (-5,1), the midpoint of the first 45-degree
                // plate. It then continues from the second plate's midpoint (-7,3) to the corner
                // (-12,12). The right leg mirrors it.
                path.MoveTo(0, -8);
                path.LineTo(-5, 1);
                path.MoveTo(-7, -1);
                path.LineTo(-3, 3);
                path.MoveTo(-9, 1);
                path.LineTo(-5, 5);
                path.MoveTo(-7, 3);
                path.LineTo(-12, 12);

                path.MoveTo(0, -8);
                path.LineTo(5, 1);
                path.MoveTo(7, -1);
                path.LineTo(3, 3);
                path.MoveTo(9, 1);
                path.LineTo(5, 5);
                path.MoveTo(7, 3);
                path.LineTo(12, 12);

                // The base halves stop at x=±2, where two vertical plates from y=9 to 15 form the
                // third capacitor.
                path.MoveTo(-12, 12);
                path.LineTo(-2, 12);
                path.MoveTo(-2, 9);
                path.LineTo(-2, 15);
                path.MoveTo(2, 9);
                path.LineTo(2, 15);
                path.MoveTo(2, 12);
                path.LineTo(12, 12);
                canvas.DrawPath(path, paint);
            }
        }
    }
}
