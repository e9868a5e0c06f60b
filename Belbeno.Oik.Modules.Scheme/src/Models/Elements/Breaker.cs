/*
 * Defines a 12 by 16 breaker symbol: a square outline with leads running from ±6 to ±8 vertically,
 * filled when the device is on. The device state picks at most one of unreliable, failure or on,
 * in that order. Manual-set and operative-lock marks are then added independently at the
 * lower-right corner (6,6).
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Breaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 12;
        public override int Height => 16;
        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled { get { return false; } }

        public byte DefaultState { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            DeviceStatus status = new DeviceStatus(TmReference, Bindings, DefaultState, false);
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = Color;
                paint.Style = SKPaintStyle.Stroke;
                canvas.DrawSquareInCenter(6, paint);
                canvas.DrawLine(0, -8, 0, -6, paint);
                canvas.DrawLine(0, 8, 0, 6, paint);
                if (status.IsUnreliable)
                {
                    Draw.DrawUnreliableMark(canvas, 0, 0, 6, this, paint);
                }
                else if (status.IsFailure)
                {
                    // A failure crosses the square with a diagonal from (-6,6) to (6,-6).
                    Draw.DrawFailureMark(canvas, -6, 6, 6, -6, this);
                }
                else if (status.IsOn)
                {
                    // On redraws the same square in fill style; off leaves only the outline.
                    paint.Style = SKPaintStyle.Fill;
                    canvas.DrawSquareInCenter(6, paint);
                }
                if (status.IsManuallySet)
                {
                    Draw.DrawManuallySetMark(canvas, 6, 6, this);
                }
                if (status.IsOperLocked)
                {
                    Draw.DrawOperLockMark(canvas, 6, 6, this);
                }
            }
        }
    }
}
