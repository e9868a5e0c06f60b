/*
 * Draws a straight segment from the local origin to the offset of the second endpoint, with an
 * optional stroke width and dash pattern. Its size comes from the endpoints, not from Width and
 * Height.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Линия
    /// </summary>
    public class Line : Element
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        public byte Weight { get; set; }

        public Modus.LineStyle Style { get; set; }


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

                // A Weight of 0 or 1 leaves the paint's default stroke width of 0, which Skia
                // draws as a one-pixel hairline.
                if (Weight > 1)
                    paint.StrokeWidth = Weight;

                // The dash arrays alternate on and off lengths. For example, DashDot draws 6 on, 3
                // off, 2 on, 3 off and repeats every 14 units. Any other style leaves the line
                // solid.
                switch (Style)
                {
                    case Modus.LineStyle.Dash:
                        paint.PathEffect = SKPathEffect.CreateDash(new float[] { 6f, 3f }, 0);
                        break;
                    case Modus.LineStyle.Dot:
                        paint.PathEffect = SKPathEffect.CreateDash(new float[] { 2f, 3f }, 0);
                        break;
                    case Modus.LineStyle.DashDot:
                        paint.PathEffect = SKPathEffect.CreateDash(new float[] { 6f, 3f, 2f, 3f }, 0);
                        break;
                }

                canvas.DrawLine(0, 0, X2 - X1, Y2 - Y1, paint);
            }
        }

        #endregion
    }
}
