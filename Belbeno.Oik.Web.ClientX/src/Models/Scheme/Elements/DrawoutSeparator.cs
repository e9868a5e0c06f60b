/*
 * Draws a drawout separator: a 16 by 48 symbol with a Separator painted through a temporary
 * instance at its centre and drawout contacts at y = -24 and y = 24. Paint builds a DeviceStatus
 * from the scene, main TM status, bindings and DefaultState. When the device is neither under
 * checkup nor under maintenance, it draws the full contacts with leads. Otherwise the scene's
 * SchemeDrawoutStyle picks how the contacts split and whether the separator is shifted or
 * whitened. PaintSeparator hands this element's scene, colors, state, rotation, scale and bindings
 * to the Separator, which draws at the canvas's current transform.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements
{
    /// <summary>
    /// Выкатной отделитель
    /// </summary>
    public  class DrawoutSeparator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        /// <summary>
        /// The contacts at ±24 are half of this height, placing them on the top and bottom edges.
        /// </summary>
        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Feeds both the drawout DeviceStatus and the inner Separator, so both fall back to the
        /// same state.
        /// </summary>
        public byte DefaultState { get; set; }

        public override void Paint(SKCanvas canvas)
        {
            using (var paint = new SKPaint { Color = Color, Style = SKPaintStyle.Stroke })
            {
                UpdatePaintWeight(paint);

                var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);

                // Either drawout condition starts with only the first halves of both contacts. The
                // style branch below decides what, if anything, completes them.
                if (deviceStatus.IsDrawoutUnderCheckup || deviceStatus.IsDrawoutUnderMaintenance)
                {
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);

                    switch (Scene.SchemeSettings.SchemeDrawoutStyle)
                    {
                        case SettingsSchemeDrawoutStyle.Special:
                            PaintSeparator(canvas, Color);

                            // Special-style leads end at ±16, shorter than the ±19 of the in-place
                            // drawing, to fit the SpecialLastHalf parts.
                            canvas.DrawLine(0, -8, 0, -16, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.SpecialLastHalf, paint);

                            canvas.DrawLine(0, 8, 0, 16, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.SpecialLastHalf, paint);

                            // The extra mark at (8, -8) distinguishes checkup from maintenance in
                            // the Special style.
                            if (deviceStatus.IsDrawoutUnderCheckup)
                                Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);

                            return;

                        case SettingsSchemeDrawoutStyle.Default:
                        case SettingsSchemeDrawoutStyle.Raldeza:
                            if (deviceStatus.IsDrawoutUnderMaintenance)
                            {
                                // Everything after this point is moved 5 units right: the
                                // separator, its leads and the last halves. The first halves
                                // already drawn stay where they were.
                                canvas.Translate(5, 0);
                                PaintSeparator(canvas, Color);

                                canvas.DrawLine(0, -8, 0, -19, paint);
                                Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.LastHalf, paint);

                                canvas.DrawLine(0, 8, 0, 19, paint);
                                Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.LastHalf, paint);

                                return;
                            }

                            // Checkup leaves the separator centred, with leads cut to ±14 and the
                            // last halves drawn with the ReversedLastHalf part.
                            if (deviceStatus.IsDrawoutUnderCheckup)
                            {
                                PaintSeparator(canvas, Color);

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
                            // Fuse-simulating styles and unknown values: checkup paints the
                            // separator in white only. Maintenance stops after the first contact
                            // halves.
                            if (deviceStatus.IsDrawoutUnderCheckup)
                            {
                                PaintSeparator(canvas, SKColors.White);

                                return;
                            }

                            break;
                    }
                }
                else
                {
                    // In place: full contacts at ±24 with leads from ±8 to ±19 meeting the
                    // separator.
                    PaintSeparator(canvas, Color);

                    canvas.DrawLine(0, -8, 0, -19, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);

                    canvas.DrawLine(0, 8, 0, 19, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
                }
            }
        }

        /// <summary>
        /// A new Separator is built on every call, so the current bindings are applied. The color
        /// argument lets the checkup branch paint it white.
        /// </summary>
        private void PaintSeparator(SKCanvas canvas, SKColor color)
        {
            var disconnector = new Separator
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
