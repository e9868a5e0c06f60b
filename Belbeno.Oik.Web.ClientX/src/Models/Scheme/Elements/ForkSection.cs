/*
 * Draws a fork onto a section as a plain V: diagonals from the top corners (-8, -8) and (8, -8)
 * meet at the centre (0, 0). Only the upper half of the 16 by 16 box is used, and no state is
 * read.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Развилка на секцию
    /// </summary>
    public class ForkSection : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                using (var path = new SKPath())
                {
                    UpdatePaintWeight(paint);

                    path.MoveTo(-8, -8);
                    path.LineTo(0, 0);
                    path.LineTo(8, -8);

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
