/*
 * Draws a branch joint sleeve as a diamond with leads at the top and bottom and a side branch on
 * the left, all stroked in the element's Color. Mirroring is enabled because the single side
 * branch makes the shape asymmetric.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Муфта кабельная линейная ответвительная
    /// </summary>
    public class MuftLineBranch : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 12;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => true;

        #endregion

        #region Public methods

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                using (SKPath path = new SKPath())
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // The diamond's corners sit at ±6 on each axis, and the top lead joins it at
                    // (0, -6).
                    path.MoveTo(0, -8);
                    path.LineTo(0, -6);
                    path.LineTo(6, 0);
                    path.LineTo(0, 6);
                    path.LineTo(-6, 0);
                    path.LineTo(0, -6);
                    path.MoveTo(0, 6);
                    path.LineTo(0, 8);
                    // Only the left corner gets a branch, out to x -8. This is the one feature
                    // that makes the shape asymmetric.
                    path.MoveTo(-6, 0);
                    path.LineTo(-8, 0);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
