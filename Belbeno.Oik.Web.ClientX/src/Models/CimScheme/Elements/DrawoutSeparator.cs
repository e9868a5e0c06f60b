/*
 * Paints a drawout separator: an inner Separator symbol between drawout contacts at y = -24 and y
 * = 24. The layout follows a DeviceStatus built from Scene, MainTmStatus, Bindings and
 * IsOnByDefault. When neither withdrawn flag is set, the symbol is drawn whole. When either flag
 * is set, the contact first halves are drawn and SchemeDrawoutStyle decides the rest.
 * PaintSeparator builds a temporary Separator from this element's state and bindings and paints it
 * in the scheme's disconnector style.
 */
using static Belbeno.Oik.Web.ClientX.Models.CimScheme.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements
{
    public class DrawoutSeparator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Reaches DeviceStatus and the inner Separator alike, so both use one default.
        /// </summary>
        public bool IsOnByDefault { get; set; }

        public override void Paint(SkiaSharp.SKCanvas canvas)
        {
            using var paint = new SkiaSharp.SKPaint()
            {
                Color = Color,
                Style = SkiaSharp.SKPaintStyle.Stroke
            };
            UpdatePaintWeight(paint);

            // Built after the paint is set up and rebuilt on each call. Its two drawout flags
            // choose the branch.
            DeviceStatus status = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);
            if (status.IsDrawoutUnderCheckup || status.IsDrawoutUnderMaintenance)
            {
                // These first halves come before the switch, so they stay visible in every style,
                // including the default one.
                Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);

                switch (Scene.SchemeSettings!.SchemeDrawoutStyle)
                {
                    case SettingsSchemeDrawoutStyle.Special:
                        // Special style keeps the symbol unshifted, with 8-unit leads from ±8 to
                        // ±16.
                        PaintSeparator(canvas, Color);
                        canvas.DrawLine(0, -8, 0, -16, paint);
                        Draw.DrawDrawoutContactUp(canvas, 0, -24,
                            Util.DrawoutContactParts.SpecialLastHalf, paint);
                        canvas.DrawLine(0, 8, 0, 16, paint);
                        Draw.DrawDrawoutContactDown(canvas, 0, 24,
                            Util.DrawoutContactParts.SpecialLastHalf, paint);
                        // Only the checkup state adds the mark at (8, -8).
                        if (status.IsDrawoutUnderCheckup)
                            Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);
                        break;
                    case SettingsSchemeDrawoutStyle.CellCheckup:
                    case SettingsSchemeDrawoutStyle.CellMaintenance:
                        if (status.IsDrawoutUnderMaintenance)
                        {
                            // Moves every later draw in this call 5 units along x. The contact
                            // first halves, already drawn, stay where they were, while the symbol,
                            // the leads to ±19 and the LastHalf parts move.
                            canvas.Translate(5, 0);
                            PaintSeparator(canvas, Color);
                            canvas.DrawLine(0, -8, 0, -19, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.LastHalf, paint);
                            canvas.DrawLine(0, 8, 0, 19, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24,
                                Util.DrawoutContactParts.LastHalf, paint);
                        }
                        else if (status.IsDrawoutUnderCheckup)
                        {
                            // For checkup in the Cell styles the symbol stays in place, the leads
                            // stop at ±14 and ReversedLastHalf parts are used.
                            PaintSeparator(canvas, Color);
                            canvas.DrawLine(0, -8, 0, -14, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24,
                                Util.DrawoutContactParts.ReversedLastHalf, paint);
                            canvas.DrawLine(0, 8, 0, 14, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24,
                                Util.DrawoutContactParts.ReversedLastHalf, paint);
                        }
                        break;
                    default:
                        // Other styles draw the symbol in white for checkup and draw nothing more
                        // for maintenance.
                        if (status.IsDrawoutUnderCheckup)
                            PaintSeparator(canvas, SkiaSharp.SKColors.White);
                        break;
                }
            }
            else
            {
                // Normal state: the symbol in the element colour, 11-unit leads from ±8 to ±19 and
                // full contacts at ±24.
                PaintSeparator(canvas, Color);
                canvas.DrawLine(0, -8, 0, -19, paint);
                Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
                canvas.DrawLine(0, 8, 0, 19, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
            }
        }

        /// <summary>
        /// The colour comes in as an argument so the default style can pass white. Scene, default
        /// colour, telemetry status, rotation and scale are copied from this element.
        /// </summary>
        private void PaintSeparator(SkiaSharp.SKCanvas canvas, SkiaSharp.SKColor color)
        {
            var separator = new Separator()
            {
                Scene = this.Scene,
                Color = color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle,
                Scale = Scale
            };

            // Every paint call creates a new Separator and copies each binding into it.
            Bindings.ForEach((b) => separator.AddBinding(b));

            separator.PaintCertainStyle(canvas, DetectStyle());
        }

        /// <summary>
        /// Expects Scene and the scheme's disconnector style to be present whenever painting
        /// happens.
        /// </summary>
        private SettingsSchemeDisconnectorStyle DetectStyle() => Scene!.SchemeSettings.SchemeDisconnectorStyle!;
    }
}
