/*
 * Draws a short-circuiter symbol in two steps. First, a temporary grounding disconnector, given
 * this element's scene, colours, state, bindings, rotation and scale, paints the body. Then a
 * small status marker goes on top. The marker is chosen by testing the device status flags in
 * order: unreliable (no marker), intermediate, malfunction, on, and finally off. Both rotated
 * markers are wrapped in Save/Restore, so later drawing keeps the element's own transform.
 */
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class ShortCircuitor : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 12;
        public override int Height => 32;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;
        public bool IsOnByDefault { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                // Body is delegated to a grounding disconnector copy with the same state,
                // bindings, rotation and scale; this element only adds the status marker.
                var groundingDisconnector = new GroundDisconnector
                {
                    Scene = Scene,
                    Color = Color,
                    ColorDefault = ColorDefault,
                    MainTmStatus = MainTmStatus,
                    IsOnByDefault = IsOnByDefault,
                    RotateAngle = RotateAngle,
                    Scale = Scale
                };
                Bindings.ForEach(b => groundingDisconnector.AddBinding(b));
                
                // Body is painted before the unreliable check, so unreliable data still shows the
                // grounding disconnector but no marker.
                groundingDisconnector.Paint(canvas);
                
                if (deviceStatus.IsUnreliable)
                {
                    return;
                }
                if (deviceStatus.IsIntermediate)
                {
                    // Restore must pair with this Save; without it the extra rotation would stay
                    // on the canvas after this element.
                    canvas.Save();
                    // Subtracting RotateAngle cancels the element's turn, so the marker keeps a
                    // 45-degree screen tilt; at RotateAngle 90 the net turn is -45.
                    canvas.RotateDegrees(-RotateAngle + 45);
                    Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
                    canvas.Restore();
                }
                else if (deviceStatus.IsMalfunction)
                {
                    canvas.Save();
                    // Malfunction marker placement is tuned per rotation; any angle other than 0,
                    // 90 or 180 uses the 270-degree offsets.
                    if (RotateAngle == 0)
                    {
                        canvas.RotateDegrees(-RotateAngle + 30);
                        // The shift is applied after the rotation, so (-2, -3) is measured along
                        // the rotated axes, not the screen axes.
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
                        // At 270 this gives -270 + 60 = -210 degrees, the same net tilt as the
                        // 90-degree branch's -30, before its own shift.
                        canvas.RotateDegrees(-RotateAngle + 60);
                        canvas.Translate(-2, 3);
                    }
                    // A separate filled paint in the failure colour is used, so the shared stroke
                    // paint keeps its colour.
                    using (SKPaint fillPaint = new SKPaint())
                    {
                        fillPaint.Color = Draw.ColorFailure;
                        fillPaint.IsStroke = false;
                        Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, fillPaint);
                    }
                    canvas.Restore();
                }
                else if (deviceStatus.IsOn)
                {
                    // On and off markers skip any counter-rotation, so they turn together with the
                    // symbol.
                    Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
                }
                else
                {
                    Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
                }
            }
        }
    }
}
