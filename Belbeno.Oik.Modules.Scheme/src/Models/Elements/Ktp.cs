/*
 * Draws a stroked square with a short connecting lead above it and two vertical lines at x -8 and
 * 8 inside it, all in the element's Color. The fixed 32 by 32 footprint spans -16 to 16 on both
 * axes.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Блок переходный
    /// </summary>
    public class Ktp : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 32;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods
        public override void Paint(SKCanvas canvas)
        {
            using (SKPath path = new SKPath())
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.Color = Color;
                    paint.IsStroke = true;
                    // The square goes straight onto the canvas with the shared paint, and the path
                    // lines are stroked on top of it afterwards.
                    Draw.DrawSquareInCenter(canvas, 14, paint);
                    // The lead runs from y -14 up to -16, the top edge of the 32-unit height.
                    path.MoveTo(0, -14);
                    path.LineTo(0, -16);
                    path.MoveTo(-8, -14);
                    path.LineTo(-8, 14);
                    path.MoveTo(8, -14);
                    path.LineTo(8, 14);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
