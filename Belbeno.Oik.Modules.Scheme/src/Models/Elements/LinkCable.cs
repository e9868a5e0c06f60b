using System;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Линия кабельная
    /// </summary>
    public class LinkCable : Element, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 0;

        public override int Height => 0;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods
        /// <summary>
        /// Отрисовывает элемент на канвасе
        /// </summary>
        /// <param name="canvas"></param>
        public override void Paint(SKCanvas canvas)
        {
            float a = (float)Math.Atan2(Y2 - Y1, X2 - X1);

            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                Draw.DrawArrow(canvas, 0, 0, X2 - X1, Y2 - Y1, 7, true, paint);

                // линия, идущая за стрелочкой (на место, где раньше было остриё):
                canvas.DrawLine(0, 0, X2 - X1 - 6 * (float)Math.Cos(a), Y2 - Y1 - 6 * (float)Math.Sin(a), paint);
                // штришок (должен касаться штриха стрелочки):
                canvas.DrawLine(X2 - X1, Y2 - Y1, X2 - X1 + 9 * (float)Math.Cos(a), Y2 - Y1 + 9 * (float)Math.Sin(a), paint);
            }
        }

        #endregion
    }
}
