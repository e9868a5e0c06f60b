/*
 * Draws a 12 by 31 short-circuiter by painting a new GroundDisconnector with the same colour,
 * reference, default state and rotation, then a status marker placed 7.5 units above the origin.
 * Status is rebuilt from TmReference, Bindings and DefaultState on each Paint and checked in
 * order: intermediate, failure, on, otherwise off. The shift sits inside an outer Save/Restore
 * pair and each rotated marker inside an inner one, so the canvas state after Paint is the one it
 * had before.
 */
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    public class ShortCircuitor : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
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
                return 31;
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
        /// Passed both to DeviceStatus and to the nested GroundDisconnector, so both draw from the
        /// same default.
        /// </summary>
        public byte DefaultState { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(TmReference, Bindings, DefaultState);
            using (var paint = new SKPaint())
            {
                paint.Color = Color;

                new GroundDisconnector()
                {
                    Color = Color,
                    TmReference = TmReference,
                    DefaultState = DefaultState,
                    RotateAngle = RotateAngle
                }.Paint(canvas);

                // This Save pairs with the final Restore, and every marker branch below draws
                // relative to the shifted origin.
                canvas.Save();
                canvas.Translate(0, -7.5f);

                if (deviceStatus.IsIntermediate)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    Draw.DrawRect(canvas, 0f, -2f, 4f, 2f, paint);
                    canvas.Restore();
                }
                else if (deviceStatus.IsFailure)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    // The failure marker gets an extra turn on top of the -RotateAngle + 45 degree
                    // rotation: 1.202 radians plus a (-2, -2) shift when IsNotPerpendicular is
                    // set, otherwise 0.374 radians.
                    if (IsNotPerpendicular)
                    {
                        canvas.RotateRadians(1.202f);
                        canvas.Translate(-2f, -2f);
                    }
                    else
                    {
                        canvas.RotateRadians(0.374f);
                    }

                    // The filled failure marker uses Draw.ColorFailure on its own paint, not the
                    // element colour.
                    using (var colorPaint = new SKPaint())
                    {
                        colorPaint.Color = Draw.ColorFailure;
                        colorPaint.IsStroke = false;
                        Draw.DrawRect(canvas, 0f, -2f, 4f, 2f, colorPaint);
                    }

                    canvas.Restore();
                }
                else if (deviceStatus.IsOn)
                {
                    // On and off markers are drawn unrotated on the shifted origin, with arguments
                    // (0, -2, -4, 2) and (-2, 0, 2, 4).
                    Draw.DrawRect(canvas, 0f, -2f, -4f, 2f, paint);
                }
                else
                {
                    Draw.DrawRect(canvas, -2f, 0f, 2f, 4f, paint);
                }

                canvas.Restore();
            }
        }
    }
}
