/*
 * Draws a load breaker in one of several styles chosen in the scene settings. PaintCertainStyle
 * builds a DeviceStatus once and dispatches on the style. Some styles are drawn here. The default,
 * knife-two-circles and diamond-transparent-red styles go to a temporary Breaker or Disconnector
 * copied from this element's scene, colors, main status, rotation, scale and bindings. The local
 * painters stroke a fixed outline, then draw a state symbol picked in priority order (unreliable,
 * intermediate, malfunction, on, off), then the device marks.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    /// <summary>
    /// Нагрузочный выключатель
    /// </summary>
    public class LoadBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        #region IXyElement

        /// <inheritdoc />
        public override int Width => 16;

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
        /// Used by DeviceStatus and copied into the helper elements for delegated styles.
        /// </summary>
        public bool IsOnByDefault { get; set; }

        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeLoadBreakerStyle style)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault);

            // The two diamond-with-connectors styles share one painter and differ only in which of
            // green and red means on.
            switch (style)
            {
                case SettingsSchemeLoadBreakerStyle.Triangle:
                    PaintTriangleStyle(canvas, deviceStatus);
                    break;
                case SettingsSchemeLoadBreakerStyle.DiamondWithConnectorsGreenRed:
                    PaintDiamondWithConnectors(canvas, deviceStatus, ColorGreen, ColorRed);
                    break;
                case SettingsSchemeLoadBreakerStyle.KnifeTwoCircles:
                    PaintKnifeTwoCirclesStyle(canvas);
                    break;
                case SettingsSchemeLoadBreakerStyle.DiamondTransparentRed:
                    PaintDiamondTransparentRedStyle(canvas);
                    break;
                case SettingsSchemeLoadBreakerStyle.Raldeza:
                    PaintRaldeza(canvas, deviceStatus);
                    break;
                case SettingsSchemeLoadBreakerStyle.DiamondWithConnectorsRedGreen:
                    PaintDiamondWithConnectors(canvas, deviceStatus, ColorRed, ColorGreen);
                    break;
                case SettingsSchemeLoadBreakerStyle.DiamondKnifeModusLike:
                    PaintDiamondKnifeModusLike(canvas, deviceStatus);
                    break;
                // Any other value is drawn by a Breaker through its own Paint.
                default:
                    PaintDefaultStyle(canvas);
                    break;
            }
        }

        /// <summary>
        /// Copies the state-related properties onto a new Breaker so its drawing follows this
        /// element. It is not given the DeviceStatus built in PaintCertainStyle.
        /// </summary>
        private void PaintDefaultStyle(SKCanvas canvas)
        {
            var breaker = new Breaker
            {
                Scene = Scene,
                Color = Color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle,
                Scale = Scale
            };
            // Bindings are added one at a time with AddBinding so the helper sees the same
            // bindings as this element.
            Bindings.ForEach(b => breaker.AddBinding(b));
            breaker.Paint(canvas);
        }

        private void PaintKnifeTwoCirclesStyle(SKCanvas canvas)
        {
            var disconnector = new Disconnector
            {
                Scene = Scene,
                Color = Color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle,
                Scale = Scale
            };
            Bindings.ForEach(b => disconnector.AddBinding(b));
            // Passes KnifeTwoCircles directly, so the disconnector ignores its own style setting.
            disconnector.PaintCertainStyle(canvas, SettingsSchemeDisconnectorStyle.KnifeTwoCircles);
        }

        private void PaintDiamondTransparentRedStyle(SKCanvas canvas)
        {
            var breaker = new Breaker
            {
                Scene = Scene,
                Color = Color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle,
                Scale = Scale
            };
            Bindings.ForEach(b => breaker.AddBinding(b));
            // Passes DiamondTransparentRed directly, so the breaker ignores its own style setting.
            breaker.PaintCertainStyle(canvas, SettingsSchemeBreakerStyle.DiamondTransparentRed);
        }

        /// <summary>
        /// The triangle outline is always stroked, and the on state draws the same path again
        /// filled. This style has no intermediate branch.
        /// </summary>
        private void PaintTriangleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using var paint = new SKPaint();
            using var path = new SKPath();

            paint.Color = Color;
            paint.Style = SKPaintStyle.Stroke;
            UpdatePaintWeight(paint);

            // Base along the top edge from (-8, -8) to (8, -8), apex at the bottom center (0, 8).
            path.MoveTo(-8, -8);
            path.LineTo(8, -8);
            path.LineTo(0, 8);
            path.Close();

            canvas.DrawPath(path, paint);

            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                paint.Style = SKPaintStyle.Fill;
                canvas.DrawPath(path, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }

        /// <summary>
        /// bgColorOff and bgColorOn fill the diamond for the off and on states, and yellow marks
        /// intermediate. The diamond is filled first and stroked last, so the outline stays on top
        /// of every fill.
        /// </summary>
        private void PaintDiamondWithConnectors(SKCanvas canvas, DeviceStatus deviceStatus, SKColor bgColorOff, SKColor bgColorOn)
        {
            using var paint = new SKPaint();

            // Draws with whatever color and style the paint holds at call time, so each caller
            // sets those first.
            void DrawOutline()
            {
                using var path = new SKPath();
                path.MoveTo(-8, 0);
                path.LineTo(0, 8);
                path.LineTo(8, 0);
                path.LineTo(0, -8);
                path.Close();

                canvas.DrawPath(path, paint);
            }

            paint.Color = Color;
            paint.Style = SKPaintStyle.Stroke;
            UpdatePaintWeight(paint);

            // Connector bars along the top and bottom edges, outside the diamond's points at y ±8.
            canvas.DrawLine(-8, -8, 8, -8, paint);
            canvas.DrawLine(-8, 8, 8, 8, paint);

            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
            }
            else if (deviceStatus.IsIntermediate)
            {
                paint.Color = ColorYellow;
                paint.Style = SKPaintStyle.Fill;
                DrawOutline();
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                paint.Style = SKPaintStyle.Fill;
                paint.Color = bgColorOn;
                DrawOutline();
            }
            else
            {
                paint.Style = SKPaintStyle.Fill;
                paint.Color = bgColorOff;
                DrawOutline();
            }

            // Back to the element color and stroke, so the final outline looks the same in all
            // states.
            paint.Color = Color;
            paint.Style = SKPaintStyle.Stroke;
            DrawOutline();

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }

        /// <summary>
        /// One state color for the whole symbol: the Raldeza unreliable color, red when on, green
        /// when off, otherwise Color.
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

            // Fixed parts: a top stub to a contact bar at y -6, a radius-2 circle at (0, -4) below
            // it, and a bottom stub from y 8 up to 6.
            canvas.DrawLine(0, -8, 0, -6, paint);
            canvas.DrawLine(-4, -6, 4, -6, paint);
            canvas.DrawCircle(0, -4, 2, paint);
            canvas.DrawLine(0, 8, 0, 6, paint);

            if (deviceStatus.IsUnreliable)
            {
                // Mark centered at (0, 2) with radius 5, between the circle and the bottom stub.
                DrawUnreliableMark(canvas, deviceStatus, 0, 2, 5, SKColor.Empty, Draw.ColorUnreliableRaldeza);
            }
            else if (deviceStatus.IsIntermediate)
            {
                canvas.Save();

                // Subtracting RotateAngle keeps the intermediate slash at its screen direction;
                // Restore limits this turn to that one line.
                canvas.RotateDegrees(-RotateAngle);
                canvas.DrawLine(-6, 4, 6, -4, paint);

                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -6, 6, 6, -6);
            }
            else if (deviceStatus.IsOn)
            {
                // On draws a vertical blade from just under the circle (y -2) down to the bottom
                // stub at 6. Off swings the blade from (0, 6) to (6, -2).
                canvas.DrawLine(0, -2, 0, 6, paint);
            }
            else
            {
                canvas.DrawLine(0, 6, 6, -2, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 6, 6, 6, -6);
        }

        /// <summary>
        /// Diamond with connector bars like PaintDiamondWithConnectors but never filled. The state
        /// shows as a short center line: vertical when on, horizontal when off, diagonal when
        /// intermediate.
        /// </summary>
        private void PaintDiamondKnifeModusLike(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using var paint = new SKPaint();

            paint.Color = Color;
            paint.Style = SKPaintStyle.Stroke;
            UpdatePaintWeight(paint);

            canvas.DrawLine(-8, -8, 8, -8, paint);
            canvas.DrawLine(-8, 8, 8, 8, paint);

            using (var path = new SKPath())
            {
                path.MoveTo(-8, 0);
                path.LineTo(0, 8);
                path.LineTo(8, 0);
                path.LineTo(0, -8);
                path.Close();

                canvas.DrawPath(path, paint);
            }

            if (deviceStatus.IsUnreliable)
            {
                DrawUnreliableMark(canvas, deviceStatus, 0, 0, 8);
            }
            else if (deviceStatus.IsIntermediate)
            {
                canvas.Save();

                // Cancels RotateAngle so the intermediate diagonal keeps its screen direction;
                // Save and Restore confine that to this line.
                canvas.RotateDegrees(-RotateAngle);
                canvas.DrawLine(-3, 3, 3, -3, paint);

                canvas.Restore();
            }
            else if (deviceStatus.IsMalfunction)
            {
                DrawFailureMark(canvas, -8, 8, 8, -8);
            }
            else if (deviceStatus.IsOn)
            {
                canvas.DrawLine(0, -3, 0, 3, paint);
            }
            else
            {
                canvas.DrawLine(-3, 0, 3, 0, paint);
            }

            DrawDeviceMarks(canvas, deviceStatus, 8, 8, 8, -8);
        }

        /// <summary>
        /// Read from the scene on every paint.
        /// </summary>
        private SettingsSchemeLoadBreakerStyle DetectStyle()
        {
            return Scene.SchemeSettings.SchemeLoadBreakerStyle;
        }

        /// <summary>
        /// Opaque state colors: green and red for the diamond and Raldeza styles, yellow for the
        /// intermediate diamond fill.
        /// </summary>
        private static readonly SKColor ColorGreen = new SKColor(0, 255, 0);
        private static readonly SKColor ColorRed = new SKColor(255, 0, 0);
        private static readonly SKColor ColorYellow = new SKColor(255, 255, 0);
    }
}
