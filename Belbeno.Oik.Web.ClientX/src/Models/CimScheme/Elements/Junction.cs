/*
 * Draws a connection point as the stroked path supplied by the XyComplexElement base, in the
 * element's color and weight. It declares no size and cannot be rotated or mirrored.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Место соединения двух и более элементов цепи
    /// </summary>
    public class Junction : XyComplexElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 0;

        /// <inheritdoc />
        public override int Height => 0;

        /// <inheritdoc />
        public override bool IsRotateEnabled => false;

        /// <inheritdoc />
        public override bool IsMirrorEnabled => false;

        /// <inheritdoc />
        public override void Paint(SKCanvas canvas)
        {
            // An element that fails IsValid draws nothing at all.
            if (!IsValid)
                return;

            using var paint = new SKPaint();
            using var path = new SKPath();

            paint.IsStroke = true;
            paint.Color = Color;

            UpdatePaintWeight(paint);

            // The shape comes entirely from PrepareRelativePath in the base class; this method
            // only strokes it.
            PrepareRelativePath(path, false);

            canvas.DrawPath(path, paint);
        }

        #endregion
    }
}
