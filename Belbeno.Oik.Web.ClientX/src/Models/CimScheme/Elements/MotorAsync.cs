/*
 * Draws an asynchronous motor as two concentric stroked circles in the element's color and weight.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Асинхроннный двигатель
    /// </summary>
    public class MotorAsync : Element, IXyElement, IDependableOnTopologyElement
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

            paint.Color = Color;

            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            // The outer radius of 8 fills the 16 by 16 box; the inner circle has half that radius.
            canvas.DrawCircle(0, 0, 8, paint);

            canvas.DrawCircle(0, 0, 4, paint);
        }

        #endregion
    }
}
