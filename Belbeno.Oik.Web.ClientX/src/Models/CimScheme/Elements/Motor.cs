/*
 * Draws a motor: a stroked circle of radius 8 filling the 16 by 16 box, with a letter-shaped open
 * stroke inside, in the element's color and weight.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Электродвигатель
    /// </summary>
    public class Motor : Element, IXyElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 16;

        /// <inheritdoc />
        public override int Height => 16;

        /// <inheritdoc />
        public override bool IsRotateEnabled => true;

        /// <inheritdoc />
        public override bool IsMirrorEnabled => false;

        /// <inheritdoc />
        public override void Paint(SKCanvas canvas)
        {
            using var paint = new SKPaint();

            using var path = new SKPath();

            paint.Color = Color;

            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawCircle(0, 0, 8, paint);

            // Open path, not closed. It goes up the left leg from (-3, 3) to (-3, -3), down to (0,
            // 2), up to (3, -3), and down the right leg to (3, 3).
            path.MoveTo(-3, 3);
            path.LineTo(-3, -3);
            path.LineTo(0, 2);
            path.LineTo(3, -3);
            path.LineTo(3, 3);

            canvas.DrawPath(path, paint);
        }

        #endregion
    }
}
