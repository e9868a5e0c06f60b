/*
 * Draws a fuse as a stroked rectangle with a vertical line through it. It uses the element's color
 * and the weight set by UpdatePaintWeight, and has an 8 by 16 box that can be rotated but not
 * mirrored.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Предохранитель
    /// </summary>
    public class Fuse : Element, IXyElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 8;

        /// <inheritdoc />
        public override int Height => 16;

        /// <inheritdoc />
        public override bool IsRotateEnabled => true;

        /// <inheritdoc />
        public override bool IsMirrorEnabled => false;

        /// <inheritdoc />
        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;

                paint.IsStroke = true;
                UpdatePaintWeight(paint);

                Draw.DrawRectInCenter(canvas, 4, 8, paint);
                // The line runs from y -8 to 8, the full declared height of 16 around the origin,
                // so it passes through the rectangle.
                canvas.DrawLine(0, -8, 0, 8, paint);
            }
        }

        #endregion
    }
}
