/*
 * Draws a lamp as a filled circle whose colour shows the device status, outlined in black, with
 * optional manual-set and lock marks. The status comes from a DeviceStatus built from TmReference,
 * Bindings and DefaultState. ColorOn and ColorOff are user-set properties, while the unreliable
 * colour comes from Draw.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Лампа
    /// </summary>
    public class Lamp : Element, IXyElement, IDeviceElement
    {
        #region Properties

        public override int Width => 16;

        public override int Height => 16;

        public override bool IsRotateEnabled => false;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Состояние по умолчанию 
        /// 0 - ВКЛ, 
        /// 1 - ОТКЛ
        /// </summary>
        public byte DefaultState { get; set; }

        /// <summary>
        /// Цвет при включении
        /// </summary>
        public SKColor ColorOn { get; set; }

        /// <summary>
        /// Цвет при отключении
        /// </summary>
        public SKColor ColorOff { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Рисует элемент на канвасе
        /// </summary>
        /// <param name="canvas"></param>
        public override void Paint(SKCanvas canvas)
        {
            // Built fresh on every paint, so the fill follows the current telemetry.
            DeviceStatus ds = new DeviceStatus(TmReference, Bindings, DefaultState);

            using (SKPaint paint = new SKPaint())
            {
                // Unreliable takes precedence over on and off, so an unreliable lamp never shows
                // ColorOn or ColorOff.
                if (ds.IsUnreliable) // недостоверно (сигнал канала ТМ и время жизни) на любом inService
                {
                    paint.Color = Draw.ColorUnreliable;
                }
                else if (ds.IsOn)
                {
                    paint.Color = ColorOn;
                }
                else
                {
                    paint.Color = ColorOff;
                }

                // The default fill style draws the disc first; the same paint is then switched to
                // a black stroke to outline the same circle. Radius 8 gives the 16-unit Width and
                // Height.
                canvas.DrawCircle(0, 0, 8, paint);
                paint.Color = SKColors.Black;
                paint.IsStroke = true;
                canvas.DrawCircle(0, 0, 8, paint);

                // The marks are tested independently of the fill colour and are both placed at (8,
                // 8), the lower-right corner of the 16 by 16 box.
                if (ds.IsManuallySet)
                {
                    Draw.DrawManuallySetMark(canvas, 8, 8, this);
                }

                if (ds.IsOperLocked)
                {
                    Draw.DrawOperLockMark(canvas, 8, 8, this);
                }
            }
        }

        #endregion
    }
}
