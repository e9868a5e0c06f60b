/*
 * Draws a drawout disconnector: a 16 by 48 symbol with an ordinary Disconnector painted through a
 * temporary instance in the middle, drawout contacts at y = -24 and y = 24, and leads between
 * them. Paint builds a DeviceStatus from the scene, main TM status, bindings and DefaultState.
 * When the device is neither under checkup nor under maintenance, it draws the full contacts.
 * Otherwise the scene's SchemeDrawoutStyle decides how the contacts are split and where the
 * disconnector sits. PaintDisconnector copies this element's scene, colors, state, rotation, scale
 * and bindings into the temporary Disconnector, which draws on the canvas at its current
 * transform.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Выкатной разъединитель
    /// </summary>
    public class DrawoutDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        /// <summary>
        /// Half of this height, 24, is where both contacts are drawn, so they sit on the top and
        /// bottom edges.
        /// </summary>
        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Passed both to DeviceStatus and to the inner Disconnector, so the drawout branch and the
        /// switch symbol fall back to the same state.
        /// </summary>
        public byte DefaultState { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);

            using (var paint = new SKPaint { Color = Color, Style = SKPaintStyle.Stroke })
            {
                UpdatePaintWeight(paint);

                // Checkup or maintenance first draws only the first halves of both contacts. Each
                // style branch then either completes them or leaves them as they are.
                if (deviceStatus.IsDrawoutUnderCheckup || deviceStatus.IsDrawoutUnderMaintenance)
                {
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);

                    switch (Scene.SchemeSettings.SchemeDrawoutStyle)
                    {
                        case SettingsSchemeDrawoutStyle.Special:
                            PaintDisconnector(canvas, Color);

                            // Special leads stop at ±16 rather than the ±19 used when the device
                            // is in place, which leaves room for the SpecialLastHalf contact
                            // parts.
                            canvas.DrawLine(0, -8, 0, -16, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.SpecialLastHalf, paint);

                            canvas.DrawLine(0, 8, 0, 16, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.SpecialLastHalf, paint);

                            // Only checkup gets the extra mark at (8, -8), right of the upper
                            // lead. Maintenance in this style otherwise looks the same.
                            if (deviceStatus.IsDrawoutUnderCheckup)
                                Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);

                            return;

                        case SettingsSchemeDrawoutStyle.Default:
                        case SettingsSchemeDrawoutStyle.Raldeza:
                            if (deviceStatus.IsDrawoutUnderMaintenance)
                            {
                                // Shifts everything drawn after it 5 units right: the
                                // disconnector, its leads and the last contact halves. The first
                                // halves drawn above stay put, so the two halves appear offset
                                // from each other.
                                canvas.Translate(5, 0);
                                PaintDisconnector(canvas, Color);

                                canvas.DrawLine(0, -8, 0, -19, paint);
                                Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.LastHalf, paint);

                                canvas.DrawLine(0, 8, 0, 19, paint);
                                Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.LastHalf, paint);

                                return;
                            }

                            // Checkup keeps the disconnector in place but shortens the leads to
                            // ±14 and draws the last halves with the ReversedLastHalf part.
                            if (deviceStatus.IsDrawoutUnderCheckup)
                            {
                                PaintDisconnector(canvas, Color);

                                canvas.DrawLine(0, -8, 0, -14, paint);
                                Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.ReversedLastHalf, paint);

                                canvas.DrawLine(0, 8, 0, 14, paint);
                                Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.ReversedLastHalf, paint);

                                return;
                            }

                            break;

                        case SettingsSchemeDrawoutStyle.SimulateFuse:
                        case SettingsSchemeDrawoutStyle.SimulateFuseRaldeza:
                        default:
                            // In the fuse-simulating styles and any unlisted style value, checkup
                            // paints the disconnector in white with no leads. Maintenance draws
                            // nothing past the first contact halves.
                            if (deviceStatus.IsDrawoutUnderCheckup)
                            {
                                PaintDisconnector(canvas, SKColors.White);

                                return;
                            }

                            break;
                    }
                }
                else
                {
                    // Device in place: full contacts at ±24, joined to the disconnector by leads
                    // from ±8 to ±19.
                    PaintDisconnector(canvas, Color);

                    canvas.DrawLine(0, -8, 0, -19, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);

                    canvas.DrawLine(0, 8, 0, 19, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
                }
            }
        }

        /// <summary>
        /// Builds a new Disconnector on each call, so it picks up the current bindings. The color
        /// is a parameter so the white checkup variant can share this method.
        /// </summary>
        private void PaintDisconnector(SKCanvas canvas, SKColor color)
        {
            var disconnector = new Disconnector
            {
                Scene = Scene,
                Color = color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                DefaultState = DefaultState,
                RotateAngle = RotateAngle,
                ScalePower = ScalePower
            };

            Bindings.ForEach(b => disconnector.AddBinding(b));
            disconnector.PaintCertainStyle(canvas, DetectStyle());
        }

        private SettingsSchemeDisconnectorStyle DetectStyle()
        {
            // Режимные элементы используют специальный стиль для отображения
            return IsRegimeElement
                ? Scene.SchemeSettings.SchemeDisconnectorRegimeStyle
                : Scene.SchemeSettings.SchemeDisconnectorStyle;
        }
    }
}
