/*
 * Draws a generator: a stroked circle of radius 16 filling the 32 by 32 box, with a wave of two
 * arcs inside, in the element's color and weight.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Синхронный генератор
    /// </summary>
    public class Generator : Element, IXyElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 32;

        /// <inheritdoc />
        public override int Height => 32;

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

            canvas.DrawCircle(0, 0, 16, paint);

            // Subtracting RotateAngle before the wave keeps the wave at its screen orientation;
            // the circle drawn before it looks the same at any angle.
            canvas.RotateDegrees(-RotateAngle);


            // Two arcs of 210 degrees with opposite sweeps, in the rectangles Util.Square gives
            // for (-4, 0) and (4, 0) with 4, form the wave. With forceMoveTo false, each arc is
            // joined to the path by a line.
            path.ArcTo(Util.Square(-4, 0, 4), -150, -210, false);
            path.ArcTo(Util.Square(4, 0, 4), -180, 210, false);

            canvas.DrawPath(path, paint);
        }

        #endregion
    }
}
