/*
 * Draws a closed triangle with its apex pointing down and a lead rising from the midpoint of its
 * top edge, all stroked in the element's Color. Its 32 by 32 footprint is used for layout.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Блок межфазный перемычечный
    /// </summary>
    public class Mtp : Element, IXyElement, IDependableOnTopologyElement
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
                    // The base runs from x -14 to 14 at y -14, and the apex is at (0, 14).
                    path.MoveTo(-14, -14);
                    path.LineTo(0, 14);
                    path.LineTo(14, -14);
                    path.Close();
                    // The lead runs from the base midpoint at y -14 up to y -21.
                    path.MoveTo(0, -14);
                    path.LineTo(0, -21);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        #endregion
    }
}
