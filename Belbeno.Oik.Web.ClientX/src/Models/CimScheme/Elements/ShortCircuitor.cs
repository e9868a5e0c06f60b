/*
 * Draws a short-circuitor symbol by first painting an embedded GroundDisconnector that is set up
 * with this element's scene, colors, status, default state, rotation, scale and bindings. It then
 * overlays a small rectangle placed according to the DeviceStatus built from the same inputs. An
 * unreliable status leaves only the grounding part. The intermediate, malfunction, on and off
 * states are checked in that order, and each adds a different mark.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;

/// <summary>
///     Короткозамыкатель и отделитель
/// </summary>
public class ShortCircuitor : Element, IXyElement, IDeviceElement, IGroundingDeviceElement,
    IDependableOnTopologyElement
{
    public override int Width => 12;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

        using (var paint = new SKPaint())
        {
            paint.Color = Color;

            //  заземлитель
            var groundDisconnector = new GroundDisconnector
            {
                Scene = Scene, Color = Color, ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus, IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle, Scale = Scale
            };
            // Bindings are added one by one so the helper derives its state from the same bindings
            // as this element.
            Bindings.ForEach(b => groundDisconnector.AddBinding(b));
            groundDisconnector.Paint(canvas);

            if (deviceStatus.IsUnreliable)
            {
                return;
            }

            if (deviceStatus.IsIntermediate)
            {
                canvas.Save();
                // Undoing the element rotation and adding 45 degrees puts the intermediate mark at
                // a fixed diagonal, and Save/Restore keep later drawing free of that rotation.
                canvas.RotateDegrees(-RotateAngle + 45);

                Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);

                canvas.Restore();

                return;
            }

            if (deviceStatus.IsMalfunction)
            {
                canvas.Save();

                // Angles 0, 90 and 180 each get their own rotation and shift, and every other
                // angle falls through to the last branch.
                if (RotateAngle == 0)
                {
                    canvas.RotateDegrees(-RotateAngle + 30);
                    canvas.Translate(-2, -3);
                }
                else if (RotateAngle == 90)
                {
                    canvas.RotateDegrees(-RotateAngle + 60);
                    canvas.Translate(2, -3);
                }
                else if (RotateAngle == 180)
                {
                    canvas.RotateDegrees(-RotateAngle + 30);
                    canvas.Translate(2, 3);
                }
                else
                {
                    canvas.RotateDegrees(-RotateAngle + 60);
                    canvas.Translate(-2, 3);
                }

                using (var failurePaint = new SKPaint())
                {
                    failurePaint.Color = Draw.ColorFailure;
                    failurePaint.IsStroke = false;

                    Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, failurePaint);
                }

                canvas.Restore();


                return;
            }

            // The on and off marks differ only in the coordinates passed to DrawRectWithCoords,
            // and they are drawn in the element's own frame since no extra rotation is applied
            // here.
            if (deviceStatus.IsOn)
            {
                Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
            }
            else
            {
                Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
            }
        }
    }
}
