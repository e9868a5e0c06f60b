/*
 * Draws a fuse-disconnector whose inner symbol follows the device state. Paint reads the style
 * from the scene's scheme settings. PaintCertainStyle builds a DeviceStatus from the scene,
 * MainTmStatus, the bindings and IsOnByDefault, then hands it to the Raldeza or the default
 * painter. Both painters draw the same end bars and state shapes. The Raldeza one also paints
 * everything in one state color: red when on, green when off, a special color when unreliable.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// КЗ и предохранитель
    /// </summary>
    public class FuseDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 12;

        /// <inheritdoc />
        public override int Height => 16;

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
        /// Passed into DeviceStatus on each paint; how it shapes the state is decided there.
        /// </summary>
        public bool IsOnByDefault { get; set; }

        /// <summary>
        /// Public, so a caller can draw any style; Paint passes the one from the scene settings.
        /// </summary>
        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeFuseDisconnectorStyle style)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

            // Any style other than Raldeza, including values added later, falls back to the
            // default drawing.
            switch (style)
            {
                case SettingsSchemeFuseDisconnectorStyle.Raldeza:
                    PaintRaldeza(canvas, deviceStatus);
                    break;
                default:
                    PaintDefault(canvas, deviceStatus);
                    break;
            }
        }

        /// <summary>
        /// Keeps the element's color in every state and shows the state only by shape. On draws a
        /// tall 3 by 5 rectangle with a vertical line; off draws a wide 5 by 3 one with a
        /// horizontal line.
        /// </summary>
        private void PaintDefault(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using var paint = new SKPaint();
            paint.Color = Color;

            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawLine(-4, -8, 4, -8, paint);
            canvas.DrawLine(-4, 8, 4, 8, paint);

            // The checks run in priority order: unreliable, then intermediate, then malfunction,
            // then on, and anything else is drawn as off.
            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
            }
            else if (deviceStatus.IsIntermediate)
            {
                canvas.Save();

                // If the canvas already carries RotateAngle, turning by 45 minus it gives a net 45
                // degrees on screen; with RotateAngle 90 the call turns by -45. Save and Restore
                // keep this turn away from the marks drawn afterwards.
                canvas.RotateDegrees(-RotateAngle + 45);
                Draw.DrawRectInCenter(canvas, 3, 5, paint);
                canvas.DrawLine(0, -5, 0, 5, paint);

                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                // The failure mark covers the whole 16-unit box from (-8, 8) to (8, -8) in place
                // of the inner symbol.
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                Draw.DrawRectInCenter(canvas, 3, 5, paint);
                canvas.DrawLine(0, -5, 0, 5, paint);
            }
            else
            {
                Draw.DrawRectInCenter(canvas, 5, 3, paint);
                canvas.DrawLine(-5, 0, 5, 0, paint);
            }

            // Device marks are drawn in every state, after the state symbol, along the right edge
            // at x 8.
            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }

        /// <summary>
        /// Picks one color for the whole symbol before drawing: the Raldeza unreliable color, red
        /// when on, green when off. Any state that is neither on nor off keeps the element's Color.
        /// The shapes then match PaintDefault.
        /// </summary>
        private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using var paint = new SKPaint();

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

            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawLine(-4, -8, 4, -8, paint);
            canvas.DrawLine(-4, 8, 4, 8, paint);

            if (deviceStatus.IsUnreliable)
            {
                // SKColor.Empty is passed in place of the default-style colors so the mark follows
                // the Raldeza palette.
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, SKColor.Empty, Draw.ColorUnreliableRaldeza);
            }
            else if (deviceStatus.IsIntermediate)
            {
                canvas.Save();

                canvas.RotateDegrees(-RotateAngle + 45);
                Draw.DrawRectInCenter(canvas, 3, 5, paint);
                canvas.DrawLine(0, -5, 0, 5, paint);

                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                Draw.DrawRectInCenter(canvas, 3, 5, paint);
                canvas.DrawLine(0, -5, 0, 5, paint);
            }
            else
            {
                Draw.DrawRectInCenter(canvas, 5, 3, paint);
                canvas.DrawLine(-5, 0, 5, 0, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }

        /// <summary>
        /// Read on every paint, so a changed scene setting shows on the next repaint.
        /// </summary>
        private SettingsSchemeFuseDisconnectorStyle DetectStyle()
        {
            return Scene.SchemeSettings.SchemeFuseDisconnectorStyle;
        }

        /// <summary>
        /// Raldeza on/off colors; the three-argument SKColor constructor makes them fully opaque.
        /// </summary>
        private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
        private static readonly SKColor ColorRed = new SKColor(255, 0, 0);
    }
}
