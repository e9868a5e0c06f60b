/*
 * Draws a grounding switch. A three-bar ground sign sits at the bottom (+y), a lead comes from the
 * top edge, and a moving blade between them shows the device state. Paint takes the style from the
 * scene settings, and PaintCertainStyle builds a DeviceStatus and sends it to the Raldeza or
 * default painter. The default painter uses the element color for everything. The Raldeza painter
 * keeps the ground in the element color and redraws the contact parts in a state color. Failure
 * crosses and device marks follow the box axis chosen by IsNotPerpendicular.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// КЗ 
    /// </summary>
    public class GroundDisconnector : Element, IXyElement, IDeviceElement, IGroundingDeviceElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 12;

        /// <inheritdoc />
        public override int Height => 32;

        /// <inheritdoc />
        public override bool IsRotateEnabled => true;

        /// <inheritdoc />
        public override bool IsMirrorEnabled => false;

        /// <inheritdoc />
        public override void Paint(SKCanvas canvas)
        {
            PaintCertainStyle(canvas, DetectStyle());
        }

        #endregion

        /// <summary>
        /// Passed into DeviceStatus on each paint.
        /// </summary>
        public bool IsOnByDefault { get; set; }

        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeGroundDisconnectorStyle style)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

            switch (style)
            {
                case SettingsSchemeGroundDisconnectorStyle.Raldeza:
                    PaintRaldeza(canvas, deviceStatus);
                    break;
                default:
                    PaintDefaultStyle(canvas, deviceStatus);
                    break;
            }
        }

        /// <summary>
        /// Collects all fixed strokes in one path and draws them with a single call, then adds the
        /// state blade with the same paint.
        /// </summary>
        private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();

            paint.Color = Color;

            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            // Three bars 4, 8 and 12 units wide at y 16, 13 and 10 form the ground sign at the
            // bottom of the 32-unit height.
            path.MoveTo(-2, 16);
            path.LineTo(2, 16);
            path.MoveTo(-4, 13);
            path.LineTo(4, 13);
            path.MoveTo(-6, 10);
            path.LineTo(6, 10);

            // Short stem from the widest ground bar up to a lower contact bar at y 7.
            path.MoveTo(0, 10);
            path.LineTo(0, 7);
            path.MoveTo(-3, 7);
            path.LineTo(3, 7);

            // Lead from the top edge at y -16 down to the upper contact bar at y -7; the gap from
            // -7 to 7 holds the state blade.
            path.MoveTo(0, -16);
            path.LineTo(0, -7);
            path.MoveTo(-3, -7);
            path.LineTo(3, -7);

            canvas.DrawPath(path, paint);

            // Priority order: unreliable, intermediate, malfunction, on, and otherwise off.
            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
            }
            else if (deviceStatus.IsIntermediate)
            {
                canvas.Save();

                // Subtracting RotateAngle keeps the intermediate diagonal at the same screen
                // direction however the element is turned; Restore drops the turn before the
                // marks.
                canvas.RotateDegrees(-RotateAngle);
                canvas.DrawLine(-6, 6, 6, -6, paint);

                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                // With IsNotPerpendicular set, the cross spans x -6..6 and y -16..16, matching the
                // 12 by 32 box. Otherwise the two spans swap.
                if (IsNotPerpendicular)
                {
                    DrawFailureMark(canvas, -6, 16, 6, -16);
                }
                else
                {
                    DrawFailureMark(canvas, -16, 6, 16, -6);
                }
            }
            else if (deviceStatus.IsOn)
            {
                // On draws a vertical blade from y -5 to 5 between the contact bars; off draws a
                // horizontal one from x -6 to 6.
                canvas.DrawLine(0, -5, 0, 5, paint);
            }
            else
            {
                canvas.DrawLine(-6, 0, 6, 0, paint);
            }

            // Marks sit on the right side: at x 6 over y ±16 with IsNotPerpendicular set,
            // otherwise at x 16 over y ±6.
            if (IsNotPerpendicular)
            {
                DrawDeviceMarks(canvas, deviceStatus, 6, 16, 6, -16);
            }
            else
            {
                DrawDeviceMarks(canvas, deviceStatus, 16, 6, 16, -6);
            }
        }

        /// <summary>
        /// Makes two passes with one paint and one path. The first draws the ground and stubs in
        /// the element color. Then the color is switched and the path reset, and the second pass
        /// draws the contact parts in the state color.
        /// </summary>
        private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();

            paint.Color = Color;

            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            path.MoveTo(-2, 16);
            path.LineTo(2, 16);
            path.MoveTo(-4, 13);
            path.LineTo(4, 13);
            path.MoveTo(-6, 10);
            path.LineTo(6, 10);

            // The stems stop at y 9 and -9 here; the pieces on to ±7 are drawn in the second pass
            // so they take the state color.
            path.MoveTo(0, 10);
            path.LineTo(0, 9);

            path.MoveTo(0, -16);
            path.LineTo(0, -9);

            canvas.DrawPath(path, paint);

            // The color changes only after the first DrawPath, so the ground sign stays in the
            // element color in every state. Order: unreliable color, red on, green off, otherwise
            // Color.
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

            // Reset empties the path so the first-pass strokes are not drawn again in the state
            // color.
            path.Reset();

            path.MoveTo(0, 9);
            path.LineTo(0, 7);

            path.MoveTo(0, -9);
            path.LineTo(0, -7);

            // Only the upper contact bar exists in this style; the lower side ends in a stub at y
            // 7.
            path.MoveTo(-3, -7);
            path.LineTo(3, -7);

            canvas.DrawPath(path, paint);

            if (deviceStatus.IsUnreliable)
            {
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
                if (IsNotPerpendicular)
                {
                    DrawFailureMark(canvas, -6, 16, 6, -16);
                }
                else
                {
                    DrawFailureMark(canvas, -16, 6, 16, -6);
                }
            }
            else if (deviceStatus.IsOn)
            {
                // On joins both stubs with a straight blade from y -7 to 7; off swings the blade
                // from the top contact to (6, 7), leaving the lower stub open.
                canvas.DrawLine(0, -7, 0, 7, paint);
            }
            else
            {
                canvas.DrawLine(0, -7, 6, 7, paint);
            }

            if (IsNotPerpendicular)
            {
                DrawDeviceMarks(canvas, deviceStatus, 6, 16, 6, -16);
            }
            else
            {
                DrawDeviceMarks(canvas, deviceStatus, 16, 6, 16, -6);
            }
        }

        /// <summary>
        /// Read from the scene on every paint.
        /// </summary>
        private SettingsSchemeGroundDisconnectorStyle DetectStyle()
        {
            return Scene.SchemeSettings.SchemeGroundDisconnectorStyle;
        }

        /// <summary>
        /// Raldeza state colors, fully opaque.
        /// </summary>
        private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
        private static readonly SKColor ColorRed = new SKColor(255, 0, 0);
    }
}
