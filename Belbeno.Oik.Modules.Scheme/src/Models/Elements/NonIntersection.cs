/*
 * Draws a crossing without a connection: a horizontal line from x -8 to 8 with a small
 * semicircular hop in the middle, stroked in the element's Color. Mirroring is enabled because the
 * hop lies on one side of the line only.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Пересечение без связи
    /// </summary>
    public class NonIntersection : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        #endregion

        #region Public methods

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                using (SKPath path = new SKPath())
                {
                    path.MoveTo(-8, 0);
                    path.LineTo(-3, 0);
                    // The arc starts at 180 degrees, the left end of its oval, and sweeps 180
                    // degrees clockwise. In y-down coordinates that carries it over the top to the
                    // right end before the line continues to x 8.
                    path.ArcTo(Util.SquareInCenter(3), -180, 180, false);
                    path.LineTo(8, 0);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
