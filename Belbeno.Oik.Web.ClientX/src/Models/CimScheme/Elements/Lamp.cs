/*
 * Draws a lamp: a gray disc with a border, and an inner disc showing the device state built from
 * the scene, MainTmStatus, bindings and IsOnByDefault. An unreliable state fills the inner disc
 * with the unreliable color and adds its mark. Otherwise the inner disc gets a highlight gradient
 * ending in ColorOn or ColorOff. Its strokes use the default border color and no
 * UpdatePaintWeight, so they ignore Color.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Лампа
    /// </summary>
    public class Lamp : Element, IXyElement, IDeviceElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 16;

        /// <inheritdoc />
        public override int Height => 16;

        /// <inheritdoc />
        public override bool IsRotateEnabled => false;

        /// <inheritdoc />
        public override bool IsMirrorEnabled => false;

        /// <inheritdoc />
        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

            using var paint = new SKPaint();
            using var fill = new SKPaint();

            paint.Color = Draw.ColorDefaultBorder;

            paint.IsStroke = true;

            fill.Color = new SKColor(192, 192, 192);
            fill.IsStroke = false;

            // Fill first, then border, so the border stays visible on top of the gray disc.
            canvas.DrawCircle(0, 0, 8, fill);
            canvas.DrawCircle(0, 0, 8, paint);

            if (deviceStatus.IsUnreliable)
            {
                fill.Color = Draw.ColorUnreliable;

                canvas.DrawCircle(0, 0, 6, fill);

                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 6);
            }
            else
            {
                var lampCenter = new SKPoint(0, 0);
                var lampCorner = lampCenter - new SKPoint(3, 3);
                // Any state that is not on, including intermediate or malfunction, uses ColorOff
                // here.
                SKColor flameColor = deviceStatus.IsOn ? ColorOn : ColorOff;

                // Conical gradient from a 1-unit circle at (-3, -3) to the 6-unit circle at the
                // center. It is white for the first quarter, then the state color, which gives an
                // off-center highlight; Clamp holds the end color beyond the range.
                fill.Shader = SKShader.CreateTwoPointConicalGradient(lampCorner, 1, lampCenter, 6, new SKColor[] { SKColors.White, flameColor }, new float[] { 0, 0.25f }, SKShaderTileMode.Clamp);

                canvas.DrawCircle(0, 0, 6, fill);
            }

            // Inner border drawn after the fill so the fill does not cover it.
            canvas.DrawCircle(0, 0, 6, paint);

            DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
        }

        #endregion

        public bool IsOnByDefault { get; set; }
        /// <summary>
        /// On and off colors are never set here; an unassigned SKColor is the all-zero default.
        /// </summary>
        public SKColor ColorOn { get; set; }
        public SKColor ColorOff { get; set; }
    }
}
