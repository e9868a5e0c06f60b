/*
 * Draws a 12 by 16 separator by painting a new Disconnector with the same colour, telemetry
 * reference, default state and rotation, then adding a small marker chosen from the device status.
 * DeviceStatus is rebuilt from TmReference, Bindings and DefaultState on each Paint call, so the
 * marker follows the current telemetry. The status checks run in a fixed order: intermediate
 * before failure, failure before on, and any other state is drawn as off.
 */
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class Separator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width
        {
            get
            {
                return 12;
            }
        }

        public override int Height
        {
            get
            {
                return 16;
            }
        }

        public override bool IsRotateEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool IsMirrorEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Passed both to DeviceStatus and to the nested Disconnector, so both draw from the same
        /// default.
        /// </summary>
        public byte DefaultState { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(TmReference, Bindings, DefaultState);
            using (var paint = new SKPaint())
            {
                paint.Color = Color;

                new Disconnector() { Color = Color, TmReference = TmReference, DefaultState = DefaultState, RotateAngle = RotateAngle }.Paint(canvas);

                if (deviceStatus.IsIntermediate)
                {
                    canvas.Save();
                    // For the intermediate and failure markers, the rotation is -RotateAngle + 45
                    // degrees. Save and Restore keep this rotation confined to the marker.
                    canvas.RotateDegrees(-RotateAngle + 45);
                    Draw.DrawRect(canvas, 0f, -2f, 4f, 2f, paint);
                    canvas.Restore();
                }
                else if (deviceStatus.IsFailure)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    using (var colorPaint = new SKPaint())
                    {
                        // Failure uses its own filled paint in Draw.ColorFailure instead of the
                        // element colour.
                        colorPaint.Color = Draw.ColorFailure;
                        colorPaint.IsStroke = false;
                        Draw.DrawRect(canvas, 0f, -2f, 4f, 2f, colorPaint);
                    }

                    canvas.Restore();
                }
                else if (deviceStatus.IsOn)
                {
                    // The on and off markers get no extra rotation. They are drawn with the
                    // arguments (0, -2, -4, 2) for on and (-2, 0, 2, 4) for off.
                    Draw.DrawRect(canvas, 0f, -2f, -4f, 2f, paint);
                }
                else
                {
                    Draw.DrawRect(canvas, -2f, 0f, 2f, 4f, paint);
                }
            }
        }
    }
}
