/*
 * Paints a drawout disconnector: an inner Disconnector symbol between two drawout contacts at y =
 * -24 and y = 24, which are half of Height 48. Paint builds a DeviceStatus from Scene,
 * MainTmStatus, Bindings and IsOnByDefault. If neither the checkup flag nor the maintenance flag
 * is set, it draws the full symbol. Otherwise it draws only the first halves of the contacts and
 * lets the scheme's SchemeDrawoutStyle choose the rest. The inner symbol always comes from
 * PaintDisconnector, which builds a short-lived Disconnector from this element's state and paints
 * it in the scheme's disconnector style.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class DrawoutDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Given both to DeviceStatus in Paint and to the inner Disconnector, so both start from
        /// the same default.
        /// </summary>
        public bool IsOnByDefault { get; set; }

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            // The status is built on every paint call, and its IsDrawoutUnderCheckup and
            // IsDrawoutUnderMaintenance flags pick the branch below.
            DeviceStatus status = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);
            using var paint = new SkiaSharp.SKPaint()
            {
                Color = Color,
                Style = SkiaSharp.SKPaintStyle.Stroke
            };
            UpdatePaintWeight(paint);

            if (status.IsDrawoutUnderCheckup || status.IsDrawoutUnderMaintenance)
            {
                // Both withdrawn states draw the FirstHalf contact parts before the style switch,
                // so every style keeps them, including the default branch.
                Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);

                switch (Scene.SchemeSettings.SchemeDrawoutStyle)
                {
                    case SettingsSchemeDrawoutStyle.Special:
                        // Special style keeps the symbol in place and joins it to the contacts
                        // with 8-unit lines, from ±8 to ±16.
                        PaintDisconnector(canvas, Color);
                        canvas.DrawLine(0, -8, 0, -16, paint);
                        Draw.DrawDrawoutContactUp(canvas, 0, -24,
                            Util.DrawoutContactParts.SpecialLastHalf, paint);
                        canvas.DrawLine(0, 8, 0, 16, paint);
                        Draw.DrawDrawoutContactDown(canvas, 0, 24,
                            Util.DrawoutContactParts.SpecialLastHalf, paint);
                        // In Special style, checkup differs from maintenance only by this extra
                        // mark at (8, -8).
                        if (status.IsDrawoutUnderCheckup)
                            Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);
                        break;
                    case SettingsSchemeDrawoutStyle.CellCheckup:
                    case SettingsSchemeDrawoutStyle.CellMaintenance:
                        if (status.IsDrawoutUnderMaintenance)
                        {
                            // Shifts all later drawing in this call 5 units along x, so the
                            // symbol, its 11-unit lines from ±8 to ±19 and the LastHalf parts sit
                            // beside the FirstHalf parts drawn before the switch.
                            canvas.Translate(5, 0);
                            PaintDisconnector(canvas, Color);
                            canvas.DrawLine(0, -8, 0, -19, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.LastHalf, paint);
                            canvas.DrawLine(0, 8, 0, 19, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24,
                                Util.DrawoutContactParts.LastHalf, paint);
                        }
                        else if (status.IsDrawoutUnderCheckup)
                        {
                            // Checkup in the Cell styles has no shift, shorter lines ending at ±14
                            // and ReversedLastHalf contact parts.
                            PaintDisconnector(canvas, Color);
                            canvas.DrawLine(0, -8, 0, -14, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24,
                                Util.DrawoutContactParts.ReversedLastHalf, paint);
                            canvas.DrawLine(0, 8, 0, 14, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24,
                                Util.DrawoutContactParts.ReversedLastHalf, paint);
                        }
                        break;
                    default:
                        // For any other style, checkup repaints the inner symbol in white and
                        // maintenance leaves only the two contact first halves.
                        if (status.IsDrawoutUnderCheckup)
                            PaintDisconnector(canvas, SkiaSharp.SKColors.White);
                        break;
                }
            }
            else
            {
                // Normal state: symbol in the element colour, lines from ±8 to ±19 and whole
                // contacts at ±24.
                PaintDisconnector(canvas, Color);
                canvas.DrawLine(0, -8, 0, -19, paint);
                Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
                canvas.DrawLine(0, 8, 0, 19, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
            }
        }

        /// <summary>
        /// The colour is a parameter so the default style can pass white. All other state of the
        /// inner Disconnector is copied from this element.
        /// </summary>
        private void PaintDisconnector(SkiaSharp.SKCanvas canvas, SkiaSharp.SKColor color)
        {
            var disconnector = new Disconnector()
            {
                Scene = this.Scene,
                Color = color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle,
                Scale = Scale
            };

            // Each new Disconnector gets this element's bindings again, so its own painting sees
            // the same bindings.
            Bindings.ForEach((b) => disconnector.AddBinding(b));

            disconnector.PaintCertainStyle(canvas, DetectStyle());
        }

        /// <summary>
        /// The null-forgiving operators make painting expect Scene to be set and its settings to
        /// carry a disconnector style.
        /// </summary>
        private SettingsSchemeDisconnectorStyle DetectStyle() => Scene!.SchemeSettings.SchemeDisconnectorStyle!;
    }
}
