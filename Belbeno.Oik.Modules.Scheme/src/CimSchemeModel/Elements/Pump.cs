/*
 * Paints a pump as a circle of radius 16 whose look follows a DeviceStatus built from the scene,
 * the main telemetry status, the bindings and IsOnByDefault. An unreliable or malfunction state
 * adds its mark, and otherwise a pump that is on is filled. In every branch the stroked outline
 * and the device marks are drawn afterwards, on top.
 */
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using Serilog;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Pump : Element, IXyElement, IDeviceElement
    {
        public override int Width => 32;
        public override int Height => 32;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;
        public bool IsOnByDefault { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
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
                // The style is reset here because the on branch left the paint in fill mode.
                // Without this reset the outline would also be filled.
                paint.Style = SKPaintStyle.Stroke;
                UpdatePaintWeight(paint);
                DrawOutline();
                DrawDeviceMarks(canvas, deviceStatus, 16, 16, 16, -16);

            }
        }
    }
}
