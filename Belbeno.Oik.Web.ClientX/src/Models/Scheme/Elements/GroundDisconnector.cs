/*
 * Draws a grounding disconnector: graduated bars above, a lead from below, and a switch shape
 * between them that follows telemetry state. Paint passes the scene's ground disconnector style to
 * PaintCertainStyle, which builds a DeviceStatus and dispatches to the default or Raldeza painter;
 * unknown styles fall back to default. Both painters save the canvas, shift it 7.5 units up, draw
 * the frame, and pick a state shape in the order unreliable, intermediate, malfunction, on, off.
 * They then add device marks with coordinates chosen by IsNotPerpendicular, and restore the
 * canvas. Raldeza draws the contact stubs and the switch in a state color.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Заземляющий разъединитель
    /// </summary>
    public class GroundDisconnector : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
    {
        #region Статические поля

        /// <summary>
        /// Зелёный
        /// </summary>
        private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);

        /// <summary>
        /// Красный
        /// </summary>
        private static readonly SKColor ColorRed = new SKColor(255, 0, 0);

        #endregion // Статические поля




        public override int Width => 12;

        /// <summary>
        /// 31 matches the path's span from -15.5 to 15.5, measured before the 7.5 unit shift
        /// upward.
        /// </summary>
        public override int Height => 31;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <remarks>
        /// По умолчанию - отключён
        /// </remarks>
        public byte DefaultState { get; set; } = 0;

        public override void Paint(SKCanvas canvas)
        {
            PaintCertainStyle(canvas, DetectStyle());
        }

        /// <summary>
        /// This is public, so a caller can choose the style. DeviceStatus is rebuilt on every call,
        /// so the shape always reflects current bindings.
        /// </summary>
        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeGroundDisconnectorStyle style)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);

            switch (style)
            {
                case SettingsSchemeGroundDisconnectorStyle.Raldeza:
                    PaintRaldeza(canvas, deviceStatus);
                    break;

                case SettingsSchemeGroundDisconnectorStyle.Default:
                default:
                    PaintDefaultStyle(canvas, deviceStatus);
                    break;
            }
        }

        private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            // This Save pairs with the Restore at the end, so the upward shift does not stay on
            // the canvas for later drawing. Everything below, marks included, is in shifted
            // coordinates: for example, the top bar at -15.5 lands at -23.
            canvas.Save();
            canvas.Translate(0, -7.5f);
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            using (var path = new SKPath())
            {
                UpdatePaintWeight(paint);

                // Three bars 4, 8 and 12 wide at y = -15.5, -12.5 and -9.5, widest nearest the
                // switch. A stem then runs from the widest bar to a 6-wide contact bar at y =
                // -6.5.
                path.MoveTo(-2, -15.5f);
                path.LineTo(2, -15.5f);

                path.MoveTo(-4, -12.5f);
                path.LineTo(4, -12.5f);

                path.MoveTo(-6, -9.5f);
                path.LineTo(6, -9.5f);

                path.MoveTo(0, -9.5f);
                path.LineTo(0, -6.5f);

                path.MoveTo(-3, -6.5f);
                path.LineTo(3, -6.5f);

                // The lower lead runs from the bottom edge up to a second 6-wide contact bar at y
                // = 7.5. The gap from -6.5 to 7.5 is where the state shape goes.
                path.MoveTo(0, 15.5f);
                path.LineTo(0, 7.5f);

                path.MoveTo(-3, 7.5f);
                path.LineTo(3, 7.5f);

                canvas.DrawPath(path, paint);

                if (deviceStatus.IsUnreliable)
                {
                    DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
                }
                else if (deviceStatus.IsIntermediate)
                {
                    // The canvas is turned by -RotateAngle for a diagonal from (-6, 6) to (6, -6).
                    // Restore limits the turn to this line.
                    canvas.Save();

                    canvas.RotateDegrees(-RotateAngle);

                    canvas.DrawLine(-6, 6, 6, -6, paint);

                    canvas.Restore();
                }
                else if (deviceStatus.IsMalfunction)
                {
                    // The failure mark corners are chosen per rotation. 0 gives (-6, 7.5) to (6,
                    // -15.5); 90 swaps the x and y extents to (-7.5, 6) to (15.5, -6); 180 gives
                    // (-6, 15.5) to (6, -7.5). Any other angle, such as 270 or 45, uses (-15.5, 6)
                    // to (7.5, -6).
                    if (RotateAngle == 0)
                        DrawFailureMark(canvas, -6, 7.5f, 6, -15.5f);
                    else if (RotateAngle == 90)
                        DrawFailureMark(canvas, -7.5f, 6, 15.5f, -6);
                    else if (RotateAngle == 180)
                        DrawFailureMark(canvas, -6, 15.5f, 6, -7.5f);
                    else
                        DrawFailureMark(canvas, -15.5f, 6, 7.5f, -6);
                }
                else if (deviceStatus.IsOn)
                {
                    // On: a short vertical line from -5 to 5. Off, below, draws a horizontal line
                    // from -6 to 6 instead.
                    canvas.DrawLine(0, -5, 0, 5, paint);
                }
                else
                {
                    canvas.DrawLine(-6, 0, 6, 0, paint);
                }

                // The two calls differ only by swapping the x and y extents: 6 by 15.5 when
                // IsNotPerpendicular is true, 15.5 by 6 otherwise.
                if (IsNotPerpendicular)
                {
                    DrawDeviceMarks(canvas, deviceStatus, 6, 15.5f, 6, -15.5f);
                }
                else
                {
                    DrawDeviceMarks(canvas, deviceStatus, 15.5f, 6, 15.5f, -6);
                }
            }

            canvas.Restore();
        }

        /// <summary>
        /// Draws in two passes with one path: first the frame in the element color, then a reset
        /// path for the switch parts in the state color.
        /// </summary>
        private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            canvas.Save();
            canvas.Translate(0, -7.5f);
            using (var paint = new SKPaint())
            using (var path = new SKPath())
            {
                paint.Color = Color;
                paint.IsStroke = true;

                UpdatePaintWeight(paint);

                path.MoveTo(-2, -15.5f);
                path.LineTo(2, -15.5f);

                path.MoveTo(-4, -12.5f);
                path.LineTo(4, -12.5f);

                path.MoveTo(-6, -9.5f);
                path.LineTo(6, -9.5f);

                // The stem stops at -8.5 and the lower lead at 9.5, short of the default's -6.5
                // and 7.5. The rest is drawn in the second pass, so those pieces take the state
                // color. There is no contact bar at -6.5 in this style.
                path.MoveTo(0, -9.5f);
                path.LineTo(0, -8.5f);

                path.MoveTo(0, 15.5f);
                path.LineTo(0, 9.5f);

                canvas.DrawPath(path, paint);

                // Unreliable gets Draw.ColorUnreliableRaldeza, on is red and off is green.
                // Anything else keeps Color.
                if (deviceStatus.IsUnreliable)
                {
                    paint.Color = Draw.ColorUnreliableRaldeza;
                }
                else if (deviceStatus.IsOn)
                {
                    paint.Color = ColorRed;
                }
                else if (deviceStatus.IsOff)
                {
                    paint.Color = ColorGreen;
                }
                else
                {
                    paint.Color = Color;
                }

                // Reset drops the frame segments already stroked, so they are not drawn again in
                // the state color.
                path.Reset();
                path.MoveTo(0, -8.5f);
                path.LineTo(0, -6.5f);

                path.MoveTo(0, 9.5f);
                path.LineTo(0, 7.5f);

                path.MoveTo(-3, 7.5f);
                path.LineTo(3, 7.5f);

                canvas.DrawPath(path, paint);

                if (deviceStatus.IsUnreliable)
                {
                    // The empty first color leaves Draw.ColorUnreliableRaldeza for the mark,
                    // matching the stubs just drawn.
                    DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, SKColor.Empty, Draw.ColorUnreliableRaldeza);
                }
                else if (deviceStatus.IsIntermediate)
                {
                    canvas.Save();

                    canvas.RotateDegrees(-RotateAngle);

                    canvas.DrawLine(-6, 6, 6, -6, paint);

                    canvas.Restore();
                }
                else if (deviceStatus.IsMalfunction)
                {
                    if (RotateAngle == 0)
                        DrawFailureMark(canvas, -6, 7.5f, 6, -15.5f);
                    else if (RotateAngle == 90)
                        DrawFailureMark(canvas, -7.5f, 6, 15.5f, -6);
                    else if (RotateAngle == 180)
                        DrawFailureMark(canvas, -6, 15.5f, 6, -7.5f);
                    else
                        DrawFailureMark(canvas, -15.5f, 6, 7.5f, -6);
                }
                else if (deviceStatus.IsOn)
                {
                    // On: a straight line closes the whole gap from -6.5 to 7.5. Off, below,
                    // swings the lower end 6 units right to (6, 7.5), leaving the blade open.
                    canvas.DrawLine(0, -6.5f, 0, 7.5f, paint);
                }
                else
                {
                    canvas.DrawLine(0, -6.5f, 6, 7.5f, paint);
                }

                if (IsNotPerpendicular)
                {
                    DrawDeviceMarks(canvas, deviceStatus, 6, 15.5f, 6, -15.5f);
                }
                else
                {
                    DrawDeviceMarks(canvas, deviceStatus, 15.5f, 6, 15.5f, -6);
                }
            }

            // Undoes the 7.5 unit shift from the Save at the top.
            canvas.Restore();
        }

        private SettingsSchemeGroundDisconnectorStyle DetectStyle()
        {
            // The style comes only from scene settings; there is no separate regime style for this
            // element.
            return Scene.SchemeSettings.SchemeGroundDisconnectorStyle;
        }
    }
}
