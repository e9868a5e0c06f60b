/*
 * Draws a fastening as a single half arc, with no state involved.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Крепление
    /// </summary>
    public class Fastening : Element, IXyElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 8;

        public override bool IsRotateEnabled => true;

        /// <summary>
        /// Unlike the other elements in these files, mirroring is enabled here.
        /// </summary>
        public override bool IsMirrorEnabled => true;

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                UpdatePaintWeight(paint);

                using (var path = new SKPath())
                {
                    path.MoveTo(0, 0);
                    // Starts at 180 degrees and sweeps -180 inside the rectangle from
                    // Util.Square(4, 0, 4). With forceMoveTo false, a line joins the path start
                    // (0, 0) to the arc start.
                    path.ArcTo(Util.Square(4, 0, 4), 180, -180, false);

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
