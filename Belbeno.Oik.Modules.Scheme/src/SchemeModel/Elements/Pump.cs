/*
 * Draws a pump as a circle of radius 16 whose look follows the device state that DeviceStatus
 * works out from the scene, MainTmStatus, the bindings and DefaultState. The checks run in order:
 * an unreliable state adds its mark, otherwise a malfunction adds a failure mark across the
 * symbol's corners, otherwise an on state fills the circle. In every case the outline and the
 * device marks are then drawn on top.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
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

        public byte DefaultState { get; set; }

        #endregion

        #region IElement Methods
        
        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);
            using (var paint = new SKPaint())
            {
                void DrawOutline() => canvas.DrawCircle(0, 0, 16, paint);
                paint.Color = Draw.ColorProcessDevice;
                if (deviceStatus.IsUnreliable)
                {
                    DrawUnreliableMark(canvas, deviceStatus, 0, 0, 16);
                }
                else if (deviceStatus.IsMalfunction)
                {
                    DrawFailureMark(canvas, -16, 16, 16, -16);
                }
                else if (deviceStatus.IsOn)
                {
                    paint.Style = SKPaintStyle.Fill;
                    DrawOutline();
                }
                // The paint is reset to stroke because the on branch switched it to fill. The
                // weight is set only now, so it applies to the outline.
                paint.Style = SKPaintStyle.Stroke;
                UpdatePaintWeight(paint);
                DrawOutline();
                DrawDeviceMarks(canvas, deviceStatus, 16, 16, 16, -16);
            }
        }

        #endregion
    }
}
