/*
 * Defines a rotatable capacitor symbol: two plates 20 units wide, 6 units apart at y=±3, with
 * leads from the plates out to y=±8, filling the 20 by 16 size. All four segments are separate
 * subpaths of one path, stroked in the element color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Capacitor : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 20;
        public override int Height => 16;
        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled { get { return false; } }

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            using (SKPath diOdd = new SKPath())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                diOdd.MoveTo(-10, -3);
                diOdd.LineTo(10, -3);

                diOdd.MoveTo(-10, 3);
                diOdd.LineTo(10, 3);

                diOdd.MoveTo(0, -8);
                diOdd.LineTo(0, -3);

                diOdd.MoveTo(0, 8);
                diOdd.LineTo(0, 3);
                canvas.DrawPath(diOdd, paint);
            }
        }
    }
}
