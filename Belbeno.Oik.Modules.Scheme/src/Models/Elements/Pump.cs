/*
 * Draws a pump as a circle of radius 16 in a fixed device colour. The circle's fill and marks come
 * from a DeviceStatus built from TmReference, Bindings and DefaultState. The outline is always
 * drawn, then at most one of the unreliable mark, the failure mark or a solid fill. The manual-set
 * and lock marks are added independently of those.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Насос
    /// </summary>
    public class Pump : Element, IXyElement, IDeviceElement
    {
        #region Properties

        public override int Width => 32;

        public override int Height => 32;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Состояние по умолчанию 
        /// 0 - ВКЛ, 
        /// 1 - ОТКЛ
        /// </summary>
        public byte DefaultState { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Отрисовывает элемент на канвасе
        /// </summary>
        /// <param name="canvas"></param>
        public override void Paint(SKCanvas canvas)
        {
            DeviceStatus ds = new DeviceStatus(TmReference, Bindings, DefaultState);

            using (SKPaint paint = new SKPaint())
            {
                // The fixed device colour is used here, so the element's own Color does not affect
                // the pump.
                paint.Color = Draw.ColorProcessDevice;

                // The local function captures the paint, so it draws the circle in whatever Style
                // the paint has at the time of the call.
                void DrawOutline() => canvas.DrawCircle(0, 0, 16, paint);

                // окружность внешняя
                paint.Style = SKPaintStyle.Stroke;
                DrawOutline();

                // Precedence: unreliable, then failure, then on. The off state leaves just the
                // outline.
                if (ds.IsUnreliable) // недостоверность
                {
                    Draw.DrawUnreliableMark(canvas, 0, 0, 16, this, paint);
                }
                else if (ds.IsFailure) // неисправность
                {
                    Draw.DrawFailureMark(canvas, -16, 16, 16, -16, this);
                }
                else if (ds.IsOn)
                {
                    // The same circle is drawn again with Fill, which turns the outline into a
                    // solid disc.
                    paint.Style = SKPaintStyle.Fill;
                    DrawOutline();
                }

                if (ds.IsManuallySet)
                {
                    // Both marks sit at (16, 16), the lower-right corner of the 32 by 32 box.
                    Draw.DrawManuallySetMark(canvas, 16, 16, this);
                }

                if (ds.IsOperLocked)
                {
                    Draw.DrawOperLockMark(canvas, 16, 16, this);
                }
            }
        }

        #endregion
    }
}
