/*
 * Paints a square from Draw.DrawSquareInCenter, a short lead upward from (0,-16) to (0,-21), and
 * two sets of four parallel diagonal hatch lines across the ±16 area. The lead and hatching go
 * into one path drawn in the element's Color.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Rp : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 32;
        public override int Height => 32;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                UpdatePaintWeight(paint);
                Draw.DrawSquareInCenter(canvas, 16, paint);
                path.MoveTo(0, -16);
                path.LineTo(0, -21);
                // For i=0..3 the lines run (-16,-16)→(16,16), (-8,-16)→(16,8), (0,-16)→(16,0) and
                // (8,-16)→(16,-8). That is the main diagonal plus three lines toward the top-right
                // corner.
                for (var i = 0; i <= 3; i++)
                {
                    path.MoveTo(-(16 - 8 * i), -16);
                    path.LineTo(16, 16 - 8 * i);
                }
                // This mirror set starts on the left edge and ends on the bottom edge. At i=0 it
                // repeats the main diagonal, and i=1..3 hatch the bottom-left half, for example
                // (-16,-8)→(8,16).
                for (var i = 0; i <= 3; i++)
                {
                    path.MoveTo(-16, -(16 - 8*i));
                    path.LineTo(16 - 8 * i, 16);
                }
                canvas.DrawPath(path, paint);
            }
        }
    }
}
