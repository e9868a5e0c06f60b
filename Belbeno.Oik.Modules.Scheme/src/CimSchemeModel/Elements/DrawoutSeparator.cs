/*
 * Paints a withdrawable separator symbol in a 16 by 48 box: one contact on the top edge, one on
 * the bottom edge, and a separator body between them. Paint builds a DeviceStatus from the scene,
 * MainTmStatus, Bindings and IsOnByDefault. If neither withdrawn state is set, it draws the normal
 * layout. Otherwise it draws a checkup or maintenance layout, chosen further by the scene's
 * drawout style. PaintSeparator hands the body to a temporary Separator that copies this element's
 * appearance and bindings.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.Model.Util;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements
{
    public class DrawoutSeparator : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        public override int Width => 16;

        public override int Height => 48;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Passed to both DeviceStatus and the temporary Separator, so it affects the layout choice
        /// and the body's own drawing.
        /// </summary>
        public bool IsOnByDefault { get; set; } = false;

        public override void Paint(SKCanvas canvas)
        {
            using var p = new SKPaint { Color = Color, Style = SKPaintStyle.Stroke };
            UpdatePaintWeight(p);

            // The status is rebuilt on every paint, so the picture follows the current bindings
            // without any state cached between paints.
            var devStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);

            // Both withdrawn states first draw the first halves of the two contacts at y = -24 and
            // y = 24. The style switch below decides what else is added.
            if (devStatus.IsDrawoutUnderCheckup || devStatus.IsDrawoutUnderMaintenance)
            {
                Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.FirstHalf, p);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.FirstHalf, p);

                switch (Scene.SchemeSettings.SchemeDrawoutStyle)
                {
                    // Classic joins the body to the contacts with short leads from ±8 to ±16 and
                    // uses the special last halves. Under checkup it also draws an extra mark at
                    // (8, -8).
                    case SettingsSchemeDrawoutStyle.Classic:
                    {
                        PaintSeparator(canvas, Color);
                        canvas.DrawLine(0, -8, 0, -16, p);
                        Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.SpecialLastHalf, p);
                        canvas.DrawLine(0, 8, 0, 16, p);
                        Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.SpecialLastHalf, p);

                        if (devStatus.IsDrawoutUnderCheckup)
                        {
                            Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, p);
                        }

                        break;
                    }
                    case SettingsSchemeDrawoutStyle.Filled:
                    case SettingsSchemeDrawoutStyle.Default:
                    {
                        // Under maintenance, the 5-unit shift moves everything drawn after it
                        // (body, leads to ±19 and last halves) to the right. The first halves
                        // drawn above stay at x = 0.
                        if (devStatus.IsDrawoutUnderMaintenance)
                        {
                            // сдвиг на СР
                            canvas.Translate(5, 0);
                            PaintSeparator(canvas, Color);
                            canvas.DrawLine(0, -8, 0, -19, p);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.LastHalf, p);
                            canvas.DrawLine(0, 8, 0, 19, p);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.LastHalf, p);
                        }
                        else if (devStatus.IsDrawoutUnderCheckup)
                        {
                            // сдвиг на ПРУ
                            PaintSeparator(canvas, Color);
                            // Under checkup the leads stop at ±14 instead of ±19, the reversed
                            // last halves are drawn, and the body is not shifted.
                            canvas.DrawLine(0, -8, 0, -14, p);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.ReversedLastHalf, p);
                            canvas.DrawLine(0, 8, 0, 14, p);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.ReversedLastHalf, p);
                        }

                        break;
                    }
                    // Any other style draws only the first halves. Checkup adds the body in white
                    // instead of Color, and maintenance gets no body at all.
                    default:
                    {
                        if (devStatus.IsDrawoutUnderCheckup)
                        {
                            PaintSeparator(canvas, SKColors.White);
                        }

                        break;
                    }
                }
            }
            else
            {
                // Normal state: whole contacts from the overloads without a part argument, joined
                // to the body by leads from ±8 to ±19.
                PaintSeparator(canvas, Color);
                canvas.DrawLine(0, -8, 0, -19, p);
                Draw.DrawDrawoutContactUp(canvas, 0, -24, p);

                canvas.DrawLine(0, 8, 0, 19, p);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, p);
            }
        }

        /// <summary>
        /// Creates a new Separator on each call with this element's scene, colors, status, rotation
        /// and scale, so its output fits the current canvas. The color argument replaces Color,
        /// which lets the caller paint the body in white.
        /// </summary>
        private void PaintSeparator(SKCanvas canvas, SKColor color)
        {
            var separator = new Separator
            {
                Scene = Scene,
                Color = color,
                ColorDefault = ColorDefault,
                MainTmStatus = MainTmStatus,
                IsOnByDefault = IsOnByDefault,
                RotateAngle = RotateAngle,
                Scale = Scale
            };
            // Bindings are added one by one, so the separator sees the same bindings as this
            // element.
            Bindings.ForEach(b => separator.AddBinding(b));
            separator.PaintCertainStyle(canvas, DetectStyle());
        }

        /// <summary>
        /// The body follows the scene's disconnector style, not the drawout style that Paint
        /// switches on.
        /// </summary>
        private SettingsSchemeDisconnectorStyle DetectStyle()
        {
            return Scene.SchemeSettings.SchemeDisconnectorStyle;
        }
    }
}
