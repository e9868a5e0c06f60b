/*
 * Draws a cable end sleeve: a lead coming down into a small triangle, with a longer tail below it,
 * all stroked in the element's Color.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Муфта кабельная концевая
    /// </summary>
    public class MuftEnd : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 10;

        public override int Height => 32;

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
                    // The lead ends at the apex (0, -3). The base spans x -5 to 5 at y 2, matching
                    // Width 10. The path returns to the apex itself instead of calling Close.
                    path.MoveTo(0, -8);
                    path.LineTo(0, -3);
                    path.LineTo(5, 2);
                    path.LineTo(-5, 2);
                    path.LineTo(0, -3);
                    // The tail starts at the base midpoint and runs down to y 16.
                    path.MoveTo(0, 2);
                    path.LineTo(0, 16);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
