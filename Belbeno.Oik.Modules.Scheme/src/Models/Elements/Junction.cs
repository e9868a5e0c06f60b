/*
 * Draws a plain line from the local origin to the offset of the second endpoint (X2-X1, Y2-Y1).
 * Its size comes only from those endpoints, which is why Width and Height are 0 and rotation is
 * off.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Временная линия
    /// </summary>
    public class Junction : Element, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods

        /// <summary>
        /// Рисование на канвасе
        /// </summary>
        /// <param name="canvas"></param>
        /// <returns></returns>
        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                // The paint keeps its default style; only the colour is set, from the element's
                // Color.
                canvas.DrawLine(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }

        #endregion
    }
}
