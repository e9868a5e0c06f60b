/*
 * Defines a rotatable 32 by 32 capacitor bank symbol. It has a small capacitor sign in each of its
 * three sides, all stroked as one path in the element color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    // Конденсаторная батарея присоединения БСВ из больших конденсаторов
    public class CapacitorBankBigCapacitors : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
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
                path.LineTo(0, -16);
                // Left side: the leg runs from the top point (0,-16) to (-7,-3), the midpoint of
                // the first 45-degree plate. A second parallel plate follows with its midpoint at
                // (-9,-1), and the leg continues from there to (-16,12). The right side mirrors
                // this with positive x.
                path.MoveTo(0, -16);
                path.LineTo(-7, -3);
                path.MoveTo(-9, -5);
                path.LineTo(-5, -1);
                path.MoveTo(-11, -3);
                path.LineTo(-7, 1);
                path.MoveTo(-9, -1);
                path.LineTo(-16, 12);

                path.MoveTo(0, -16);
                path.LineTo(7, -3);
                path.MoveTo(9, -5);
                path.LineTo(5, -1);
                path.MoveTo(11, -3);
                path.LineTo(7, 1);
                path.MoveTo(9, -1);
                path.LineTo(16, 12);

                // The base runs in from both corners at y=12 and stops at x=±2. There, two
                // vertical 8-unit plates from y=8 to 16 form the third capacitor.
                path.MoveTo(-16, 12);
                path.LineTo(-2, 12);
                path.MoveTo(-2, 8);
                path.LineTo(-2, 16);
                path.MoveTo(2, 8);
                path.LineTo(2, 16);
                path.MoveTo(2, 12);
                path.LineTo(16, 12);
                canvas.DrawPath(path, paint);
            }
        }
    }
}
