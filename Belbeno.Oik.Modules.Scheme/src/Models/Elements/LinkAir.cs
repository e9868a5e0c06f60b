/*
 * Draws an overhead line as an arrow along the segment from the local origin to the second
 * endpoint, plus a shaft that stops short of the tip. The direction angle of the segment places
 * the end of that shaft.
 */
using System;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Линия воздушная
    /// </summary>
    public class LinkAir : Element, IDependableOnTopologyElement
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
            // The angle of the segment in radians, taken from the endpoint offsets.
            float a = (float)Math.Atan2(Y2 - Y1, X2 - X1);

            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                // After the arrow, the shaft is drawn to a point 10 units back from the endpoint
                // along the same direction. For example, a horizontal segment of length 100 has
                // angle 0, so the shaft ends at x 90.
                Draw.DrawArrow(canvas, 0, 0, X2 - X1, Y2 - Y1, 11, true, paint);

                // линия, идущая за стрелочкой (на место, где раньше было остриё):
                canvas.DrawLine(0, 0, X2 - X1 - 10 * (float)Math.Cos(a), Y2 - Y1 - 10 * (float)Math.Sin(a), paint);
            }
        }


        #endregion
    }
}
