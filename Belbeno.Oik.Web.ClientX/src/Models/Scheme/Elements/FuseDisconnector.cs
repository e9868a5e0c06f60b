/*
 * Draws a fuse disconnector whose inner symbol follows telemetry state. Paint reads the scene's
 * fuse disconnector style and passes it to PaintCertainStyle. That method builds a DeviceStatus
 * from the scene, main TM status, bindings and DefaultState and hands it to the Default or Raldeza
 * painter, with any other style value falling back to Default. Both painters draw terminal bars at
 * y = -8 and y = 8, pick one state shape in the order unreliable, intermediate, malfunction, on,
 * otherwise off, and finish with DrawDeviceMarks. Raldeza additionally colors the terminals and
 * shape by state.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Предохранитель-разъединитель
    /// </summary>
    public class FuseDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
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




        /// <summary>
        /// With Width 12 and Height 16, the terminal bars at ±8 sit on the top and bottom edges.
        /// </summary>
        public override int Width => 12;

        public override int Height => 16;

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
        /// This is public, so a caller can pass a style instead of the scene's. DeviceStatus is
        /// rebuilt on each call, so state is read afresh on every paint.
        /// </summary>
        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeFuseDisconnectorStyle style)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);

            switch (style)
            {
                case SettingsSchemeFuseDisconnectorStyle.Raldeza:
                    PaintRaldeza(canvas, deviceStatus);
                    break;

                case SettingsSchemeFuseDisconnectorStyle.Default:
                default:
                    PaintDefault(canvas, deviceStatus);
                    break;
            }
        }

        private void PaintDefault(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using (var paint = new SKPaint { Color = Color, IsStroke = true })
            {
                UpdatePaintWeight(paint);

                canvas.DrawLine(-4, -8, 4, -8, paint);
                canvas.DrawLine(-4, 8, 4, 8, paint);

                // The checks run in priority order, so an unreliable device shows only the
                // unreliable mark whatever other flags are set.
                if (deviceStatus.IsUnreliable)
                {
                    DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
                }
                else if (deviceStatus.IsIntermediate)
                {
                    // Save and Restore confine the extra rotation of -RotateAngle + 45 degrees; at
                    // RotateAngle 90, the canvas turns by -45. Without the Restore,
                    // DrawDeviceMarks below would be drawn rotated too.
                    canvas.Save();

                    canvas.RotateDegrees(-RotateAngle + 45);

                    Draw.DrawRectInCenter(canvas, 3, 5, paint);
                    canvas.DrawLine(0, -5, 0, 5, paint);

                    canvas.Restore();
                }
                else if (deviceStatus.IsMalfunction)
                {
                    // The failure mark runs corner to corner from (-8, 8) to (8, -8).
                    DrawFailureMark(canvas, -8, 8, 8, -8);
                }
                else if (deviceStatus.IsOn)
                {
                    // On: DrawRectInCenter(3, 5) with a vertical line. Off, below, swaps both
                    // arguments and the line to horizontal.
                    Draw.DrawRectInCenter(canvas, 3, 5, paint);
                    canvas.DrawLine(0, -5, 0, 5, paint);
                }
                else
                {
                    Draw.DrawRectInCenter(canvas, 5, 3, paint);
                    canvas.DrawLine(-5, 0, 5, 0, paint);
                }

                // The marks use the same coordinates in every state, after the state shape.
                DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
            }
        }

        /// <summary>
        /// The Raldeza style colors by state: red when on, green when off, its own color when
        /// unreliable. Intermediate and malfunction keep the element color.
        /// </summary>
        private void PaintRaldeza(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            // The color is decided once, before any drawing, so the terminals and the state shape
            // share it. This chain tests unreliable, on, then off, unlike the shape chain below,
            // which tests intermediate and malfunction before on.
            using (var paint = new SKPaint())
            {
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
                    // An empty first color leaves the second, the Raldeza unreliable color, for
                    // the mark.
                    DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6, SKColor.Empty, Draw.ColorUnreliableRaldeza);
                }
                else if (deviceStatus.IsIntermediate)
                {
                    canvas.Save();

                    // Uses the same 45 degree offset as the default style, drawn in the state
                    // color.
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

                // Same mark coordinates as the default style, so switching styles does not move
                // the marks.
                DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
            }
        }

        /// <summary>
        /// Unlike the drawout elements' DetectStyle, there is no regime variant; the style comes
        /// straight from scene settings.
        /// </summary>
        private SettingsSchemeFuseDisconnectorStyle DetectStyle()
        {
            return Scene.SchemeSettings.SchemeFuseDisconnectorStyle;
        }
    }
}
