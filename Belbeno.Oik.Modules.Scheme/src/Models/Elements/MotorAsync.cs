/*
 * Draws an asynchronous motor as two concentric stroked circles with a short lead above them. The
 * outer radius of 8 gives the 16-unit footprint.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Двигатель асинхронный
    /// </summary>
    public class MotorAsync : Element, IXyElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        #endregion

        #region Public methods

        public override void Paint(SKCanvas canvas)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.IsStroke = true;
                canvas.DrawCircle(0, 0, 8, paint);
                canvas.DrawCircle(0, 0, 4, paint);
                // The lead continues from the outer circle's top at -8 up to -10.
                canvas.DrawLine(0, -8, 0, -10, paint);
            }
        }

        #endregion
    }
}
