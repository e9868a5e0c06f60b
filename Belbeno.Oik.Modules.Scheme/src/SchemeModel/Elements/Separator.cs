/*
 * Draws a disconnector by painting a temporary Disconnector that copies this element's state,
 * colours, rotation, scale and bindings, then adds a small state mark for some styles. The style
 * comes from scene settings, and regime elements use their own setting. The mark is chosen in a
 * fixed order: an unreliable state draws nothing, an intermediate state or a malfunction draws a
 * small rectangle turned by 45 degrees minus RotateAngle, and otherwise the on or off mark is
 * drawn. The Double style, and any style not listed, adds no mark.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Model;
using SkiaSharp;
using Svg;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements
{
    /// <summary>
    /// Разъединитель
    /// <para> 12 x 16 </para>
    /// </summary>
    public class Separator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        #region Properties

        public override int Width => 12;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        public byte DefaultState { get; set; }

        #endregion

        #region IElement Methods

        public override void Paint(SKCanvas canvas)
        {
            PaintCertainStyle(canvas, DetectStyle());
        }

        /// <summary>
        /// This method takes the style as a parameter, so a caller can force one. The temporary
        /// element receives each binding through AddBinding before it paints, so its own painting
        /// uses the same bindings as this element.
        /// </summary>
        public void PaintCertainStyle(SKCanvas canvas, SettingsSchemeDisconnectorStyle style)
        {
            var tempElement = new Disconnector
            {
                Scene = Scene,
                Color = Color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                DefaultState = DefaultState,
                RotateAngle = RotateAngle,
                ScalePower = ScalePower,
            };
            Bindings.ForEach(b => tempElement.AddBinding(b));
            tempElement.PaintCertainStyle(canvas, style);
            // The status is built here from this element's own scene, MainTmStatus, bindings and
            // DefaultState, and it chooses which mark to add.
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, false);
            switch (style)
            {
                // Single shares the knife-and-circle mark.
                case SettingsSchemeDisconnectorStyle.Single:
                case SettingsSchemeDisconnectorStyle.KnifeCircle:
                    PaintKnifeCircleStyle(canvas, deviceStatus);
                    break;
                case SettingsSchemeDisconnectorStyle.Default:
                    PaintDefaultStyle(canvas, deviceStatus);
                    break;
                case SettingsSchemeDisconnectorStyle.Double:
                default:
                    break;
            }
        }

        /// <summary>
        /// A new SKPaint fills by default, so each mark here is a solid rectangle in Color. Every
        /// state check returns early, so the first match wins and an intermediate device is never
        /// shown as malfunctioning.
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
                    // Save and Restore bracket the rotation so that later drawing keeps its
                    // previous transform. The turn is 45 degrees minus the element's RotateAngle.
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, paint);
                    canvas.Restore();
                    return;
                }
                if (deviceStatus.IsMalfunction)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    using (var fill = new SKPaint())
                    {
                        // A malfunction uses the failure colour in its own fill paint instead of
                        // the element's Color.
                        fill.Color = Draw.ColorFailure;
                        fill.IsStroke = false;
                        Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, fill);
                    }
                    canvas.Restore();
                    return;
                }
                if (deviceStatus.IsOn)
                {
                    Draw.DrawRectWithCoords(canvas, 0, -2, -4, 4, paint);
                }
                else
                {
                    Draw.DrawRectWithCoords(canvas, -2, 0, 2, 4, paint);
                }
            }
        }

        /// <summary>
        /// The states are checked in the same order as the default style; only the on and off marks
        /// differ. The off mark is a rectangle turned by a fixed 30 degrees that does not depend on
        /// RotateAngle.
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
                    return;
                }
                if (deviceStatus.IsMalfunction)
                {
                    canvas.Save();
                    canvas.RotateDegrees(-RotateAngle + 45);
                    using (var fill = new SKPaint())
                    {
                        fill.Color = Draw.ColorFailure;
                        fill.IsStroke = false;
                        Draw.DrawRectWithCoords(canvas, 0, -2, 4, 2, fill);
                    }
                    canvas.Restore();
                    return;
                }
                if (deviceStatus.IsOn)
                {
                    Draw.DrawRectWithCoords(canvas, 0, -2, -4, 2, paint);
                }
                else
                {
                    canvas.Save();
                    canvas.RotateDegrees(30);
                    Draw.DrawRectWithCoords(canvas, -1, -5, 3, -1, paint);
                    canvas.Restore();
                }
            }
        }

        /// <summary>
        /// Определеяет стиль с учетом настроек
        /// </summary>
        private SettingsSchemeDisconnectorStyle DetectStyle()
        {
            // Example: for a regime element, SchemeDisconnectorRegimeStyle decides the look, so it
            // can differ from the ordinary disconnectors on the same scheme.
            return IsRegimeElement
                ? Scene.SchemeSettings.SchemeDisconnectorRegimeStyle
                : Scene.SchemeSettings.SchemeDisconnectorStyle;
        }
        #endregion
    }
}
