/*
 * Draws a point as a filled circle of radius 2 in the element's Color. The diameter of 4 matches
 * Width and Height.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Точка
    /// </summary>
    public class Point : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 4;

        public override int Height => 4;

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
                canvas.DrawCircle(0, 0, 2, paint);
            }
        }

        #endregion
    }
}
