/*
 * Paints a symbol that cannot be rotated: a centred square from Draw.DrawSquareInCenter with size
 * argument 8, holding two stroked subpaths. The first is a vertical stroke that runs into an
 * almost closed arc. The second is a three-sided outline.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class Filter : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            using var paint = new SkiaSharp.SKPaint()
            {
                Color = Color,
                IsStroke = true
            };
            UpdatePaintWeight(paint);

            Draw.DrawSquareInCenter(canvas, 8, paint);

            using var path = new SkiaSharp.SKPath();

            path.MoveTo(-3, 3);
            path.LineTo(-3, -3);
            // The sweep of 359.99 degrees stops just short of a full turn. With forceMoveTo false,
            // the arc joins the stroke that ends at (-3, -3) instead of starting a new contour.
            path.ArcTo(Util.Square(-3, -1, 2), -90, 359.99f, false);

            // MoveTo starts a separate subpath: lines from (1, 3) up to (1, -3), across to (5, -3)
            // and down to (5, 3), left open at the bottom.
            path.MoveTo(1, 3);
            path.LineTo(1, -3);
            path.LineTo(5, -3);
            path.LineTo(5, 3);

            canvas.DrawPath(path, paint);
        }
    }
}
