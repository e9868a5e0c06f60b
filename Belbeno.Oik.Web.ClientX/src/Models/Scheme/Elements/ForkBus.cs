/*
 * Draws a fork onto a bus. Two legs at x = -24 and x = 24 rise to the top edge at y = -32 and are
 * joined by a bar at y = -16, with a stem from the bar down to the centre. All of it lies in the
 * upper half of the 48 by 64 box; nothing below y = 0 is drawn.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Развилка на шину (кабели связи)
    /// </summary>
    public class ForkBus : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 48;

        public override int Height => 64;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                using (var path = new SKPath())
                {
                    UpdatePaintWeight(paint);

                    // The legs sit on x = ±24, exactly half of Width 48.
                    path.MoveTo(-24, -32);
                    path.LineTo(-24, -16);
                    path.LineTo(24, -16);
                    path.LineTo(24, -32);

                    path.MoveTo(0, -16);
                    path.LineTo(0, 0);

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
