/*
 * Draws a short-circuitor element by first painting a temporary ground disconnector set up from
 * this element's scene, colours, state, rotation, scale and bindings, then adding a state mark
 * above it. The mark follows a DeviceStatus built from the same telemetry status, bindings and
 * default state. An intermediate state gives a tilted rectangle, a malfunction gives a filled
 * rectangle in the failure colour, and the on and off states give different small rectangles.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Короткозамыкатели
    /// </summary>
    public class ShortCircuitor : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
    {
        #region Properties
        public override int Width => 12;

        public override int Height => 31;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Passed both to the DeviceStatus and to the temporary ground disconnector, so the two
        /// read the same fallback state.
        /// </summary>
        public byte DefaultState { get; set; }

        #endregion

        #region IElement Methods
        
        /// <summary>
        /// Paints a ground disconnector, then overlays a state mark shifted 7.5 units up. Each Save
        /// is paired with a Restore.
        /// </summary>
        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);
            // This stroke paint carries the element colour for the intermediate, on and off marks
            // and is disposed once drawing ends.
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                var tempElement = new GroundDisconnector
                {
                    Scene = Scene,
                    Color = Color,
                    ColorDefault = ColorDefault,
                    MainTmStatus = MainTmStatus,
                    DefaultState = DefaultState,
                    RotateAngle = RotateAngle,
                    ScalePower = ScalePower,
                };
                // Each binding is added to the temporary element too, so it is drawn from the same
                // bindings as this one.
                Bindings.ForEach(b => tempElement.AddBinding(b));
                // The disconnector is painted before the Save and the shift, so only the mark is
                // moved up.
                tempElement.Paint(canvas);
                canvas.Save();
                canvas.Translate(0, -7.5f);
                // An unreliable state leaves only the ground-disconnector drawing.
                if (!deviceStatus.IsUnreliable)
                {
                    if (deviceStatus.IsIntermediate)
                    {
                        canvas.Save();
                        // Turns by 45 degrees minus the element's angle. For example, with
                        // RotateAngle 90 the canvas turns by −45.
                        canvas.RotateDegrees(-RotateAngle + 45);
                        Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
                        canvas.Restore();
                    }
                    else if (deviceStatus.IsMalfunction)
                    {
                        // Paired with the Restore after the fill, so the angle and offset chosen
                        // below do not reach later drawing.
                        canvas.Save();
                        // The mark angle and offset are chosen per rotation. Any angle other than
                        // 0, 90 or 180 takes the last branch.
                        if (RotateAngle == 0)
                        {
                            canvas.RotateDegrees(-RotateAngle + 30);
                            canvas.Translate(-2, -3);
                        }
                        else if (RotateAngle == 90)
                        {
                            canvas.RotateDegrees(-RotateAngle + 90 - 30);
                            canvas.Translate(2, -3);
                        }
                        else if (RotateAngle == 180)
                        {
                            canvas.RotateDegrees(-RotateAngle + 30);
                            canvas.Translate(2, 3);
                        }
                        else
                        {
                            canvas.RotateDegrees(-RotateAngle + 90 - 30);
                            canvas.Translate(-2, 3);
                        }
                        // A separate fill paint keeps the shared stroke paint in the element
                        // colour.
                        using (var fill = new SKPaint())
                        {
                            fill.Color = Draw.ColorFailure;
                            fill.IsStroke = false;
                            Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, fill);
                        }
                        canvas.Restore();
                    }
                    else if (deviceStatus.IsOn)
                    {
                        // On mark: spans x 0 to −4 across y −2 to 2.
                        Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
                    }
                    else
                    {
                        // Off mark: same size, but spans x −2 to 2 and y 0 to 4.
                        Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
                    }
                }
                // Undoes the 7.5-unit shift, so later drawing is not displaced.
                canvas.Restore();
            }
        } 

        #endregion
    }
}
