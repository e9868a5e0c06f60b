/*
 * Draws a line symbol: an upward triangle with a short stem below it, stroked in the element's
 * color inside a rotatable 16 by 16 box.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Линия
    /// </summary>
    public class Link : Element, IXyElement, IDependableOnTopologyElement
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

            // Triangle apex at the top edge (0, -8), base along y 4 from x -8 to 8; Close draws
            // the last side.
            path.MoveTo(0, -8);
            path.LineTo(8, 4);
            path.LineTo(-8, 4);
            path.Close();

            // MoveTo starts a new contour, so the stem from the base middle to the bottom edge at
            // y 8 is not joined to the triangle.
            path.MoveTo(0, 4);
            path.LineTo(0, 8);

            canvas.DrawPath(path, paint);
        }

        #endregion
    }
}
