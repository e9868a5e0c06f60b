/*
 * Draws a filter: a 16 by 16 square with two line glyphs inside, fixed regardless of device state.
 * Rotation is not enabled for this element.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Фильтр
    /// </summary>
    public class Filter : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                UpdatePaintWeight(paint);

                Draw.DrawSquareInCenter(canvas, 8, paint);

                using (var path = new SKPath())
                {
                    path.MoveTo(-3, 3);
                    path.LineTo(-3, -3);
                    // A 359.99 degree sweep starting at -90 gives an almost closed loop. Because
                    // forceMoveTo is false, the loop is joined to the stroke that ends at (-3,
                    // -3).
                    path.ArcTo(Util.Square(-3, -1, 2), -90, 359.99f, false);

                    // Second glyph: an open frame from (1, 3) up to (1, -3), across to (5, -3) and
                    // down to (5, 3).
                    path.MoveTo(1, 3);
                    path.LineTo(1, -3);
                    path.LineTo(5, -3);
                    path.LineTo(5, 3);

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
