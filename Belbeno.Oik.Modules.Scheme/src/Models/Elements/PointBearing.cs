/*
 * Draws a support as a filled circle of radius 4 in the element's Color. The diameter of 8 matches
 * Width and Height.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Опора
    /// </summary>
    public class PointBearing : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 8;

        public override int Height => 8;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = false;

                canvas.DrawCircle(0, 0, 4, paint);
            }
        }

        #endregion
    }
}
