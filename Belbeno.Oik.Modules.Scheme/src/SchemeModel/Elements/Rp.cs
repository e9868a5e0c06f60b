/*
 * Draws an arrester in the element's Color as a centred square from Draw.DrawSquareInCenter,
 * hatched with diagonal lines, with a short lead rising from (0, -16) to (0, -21). It rotates but
 * does not mirror.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Разрядник
    /// </summary>
    public class Rp : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 32;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        #endregion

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
                // Each pass steps 8 units. For example, f = 0 gives the full diagonal (-16,-16) to
                // (16,16) and f = 1 gives (-8,-16) to (16,8). The second loop draws the matching
                // lines below the diagonal, so f = 0 draws that diagonal twice.
                for (int f = 0; f <= 3; f++)
                {
                    path.MoveTo(-(16 - 8 * f), -16);
                    path.LineTo(16, 16 - 8 * f);
                }
                for (int f = 0; f <= 3; f++)
                {
                    path.MoveTo(-16, -(16 - 8 * f));
                    path.LineTo((16 - 8 * f), 16);
                }
                canvas.DrawPath(path, paint);
            }
        }

    }
}
