/*
 * Draws a cable joint sleeve as a diamond with leads at the top and bottom, stroked in the
 * element's Color. It has the same outline as the branch sleeve but no side branch, so the shape
 * is symmetric and mirroring stays off.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Муфта кабельная соединительная
    /// </summary>
    public class MuftLineJoint : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 12;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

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
                    // The diamond's corners are at ±6. The leads extend from ±6 to ±8, so the
                    // drawing spans -8 to 8, matching Height 16.
                    path.MoveTo(0, -8);
                    path.LineTo(0, -6);
                    path.LineTo(6, 0);
                    path.LineTo(0, 6);
                    path.LineTo(-6, 0);
                    path.LineTo(0, -6);
                    path.MoveTo(0, 6);
                    path.LineTo(0, 8);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
