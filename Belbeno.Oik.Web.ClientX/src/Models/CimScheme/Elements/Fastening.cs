/*
 * Paints a single arc. It starts at the origin and follows the square from Util.Square(4, 0, 4),
 * sweeping -180 degrees from the 180 degree point. It is the only element here with mirroring
 * enabled.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Fastening : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 8;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            using var paint = new SkiaSharp.SKPaint()
            {
                Color = Color,
                IsStroke = true
            };
            UpdatePaintWeight(paint);

            using var path = new SkiaSharp.SKPath();

            path.MoveTo(0, 0);
            // Because forceMoveTo is false, the path joins (0, 0) to the arc's start with a line
            // instead of starting a new contour.
            path.ArcTo(Util.Square(4, 0, 4), 180, -180, false);

            canvas.DrawPath(path, paint);
        }
    }
}
