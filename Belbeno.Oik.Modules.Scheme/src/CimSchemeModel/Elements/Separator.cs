/*
 * Paints a separator as a disconnector with a small state marker drawn over it. Paint reads the
 * disconnector style from the scene settings. PaintCertainStyle copies this element's scene,
 * colours, telemetry status, default state, rotation, scale and bindings into a new Disconnector,
 * which paints the base symbol in that style. It then draws a marker chosen from a DeviceStatus
 * built from the same inputs, and the Knife and KnifeCircle styles share one marker routine.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Serilog;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class Separator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 12;
        public override int Height => 16;
        public override bool IsRotateEnabled => true;
        public override bool IsMirrorEnabled => false;
        public bool IsOnByDefault { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            PaintCertainStyle(canvas, DetectStyle());
        }

        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
        {
            // A new Disconnector is built on every paint, so its look follows this element's
            // current values. Any property that is not set here keeps the Disconnector's own
            // default.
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
            // Each binding object this element holds is passed to AddBinding in turn, so the
            // disconnector sees the same bindings.
            Bindings.ForEach(b => disconnector.AddBinding(b));
            
            disconnector.PaintCertainStyle(canvas, style);

            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, false);

            // Styles other than Default, Knife and KnifeCircle get only the disconnector's
            // drawing, with no marker.
            switch (style)
            {
                case SettingsSchemeDisconnectorStyle.Default:
                    PaintDefaultStyle(canvas, deviceStatus);
                    break;
                case SettingsSchemeDisconnectorStyle.Knife:
                case SettingsSchemeDisconnectorStyle.KnifeCircle:
                    PaintKnifeCircleStyle(canvas, deviceStatus);
                    break;
            }
        }

        /// <summary>
        /// Picks the marker by state in this order: unreliable draws nothing, then intermediate,
        /// malfunction, on and off. The two diagonal cases cancel RotateAngle and turn 45 degrees,
        /// so at RotateAngle 90 the canvas turns by -45.
        /// </summary>
        private void PaintDefaultStyle(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                if (deviceStatus.IsUnreliable)
                {
                    return;
                }
                if (deviceStatus.IsIntermediate)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    // The paint keeps SKPaint's default fill style, so the intermediate marker is
                    // a solid square in Color.
                    Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
                    canvas.Restore();
                }
                else if (deviceStatus.IsMalfunction)
                {
                    // A malfunction draws the same square in the failure colour with its own fill
                    // paint. Save and Restore keep the rotation from affecting later drawing.
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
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
                    // When on, the corners (0,-2) and (-4,4) place a 4x6 block to the left of the
                    // axis. The off case below uses (-2,0) and (2,4), a 4x4 block centred on the
                    // axis just below the origin.
                    Draw.DrawRectWithCoords(canvas, 0, -2, -4, 4, paint);
                }
                else
                {
                    Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
                }
            }
        }

        /// <summary>
        /// Uses the same state order and the same diagonal markers as the default style, and only
        /// the on and off rectangles differ.
        /// </summary>
        private void PaintKnifeCircleStyle(SKCanvas canvas, DeviceStatus deviceStatus)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = Color;
                if (deviceStatus.IsUnreliable)
                {
                    return;
                }
                if (deviceStatus.IsIntermediate)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
                    canvas.Restore();
                }
                else if (deviceStatus.IsMalfunction)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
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
                    // When on, the corners (0,-2) and (-4,2) give a 4x4 block to the left of the
                    // axis.
                    Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
                }
                else
                {
                    // When off, the canvas turns a fixed 30 degrees that does not depend on
                    // RotateAngle. In that turned frame a 4x4 block sits above the origin, from
                    // (-1,-5) to (3,-1).
                    canvas.Save();
                    canvas.RotateDegrees(30);
                    Draw.DrawRectWithCoords(canvas, -1, -5, 3, -1, paint);
                    canvas.Restore();
                }
            }
        }


        /// <summary>
        /// The style comes from the scene settings, not from a per-element property.
        /// </summary>
        private SettingsSchemeDisconnectorStyle DetectStyle()
        {
            return Scene.SchemeSettings.SchemeDisconnectorStyle;
        }
    }
}
