/*
 * Draws a 12 by 16 earthing symbol: the earth glyph placed at (0, 2), with a lead from the top
 * edge at y = -8 down to it. No state is read, so it always looks the same.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Заземление
    /// </summary>
    public class Earthing : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 12;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                UpdatePaintWeight(paint);

                Draw.DrawEarth(canvas, 0, 2, paint);

                canvas.DrawLine(0, -8, 0, 2, paint);
            }
        }
    }
}
