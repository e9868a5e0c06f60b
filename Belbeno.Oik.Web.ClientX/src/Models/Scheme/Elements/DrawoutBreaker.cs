/*
 * Paints a withdrawable breaker as a Breaker symbol at the origin between drawout contacts at y
 * -24 and y 24. When the status reports neither checkup nor maintenance, full contacts are drawn
 * with leads from ±8 to ±19. Otherwise the first contact halves are always drawn, and
 * SchemeDrawoutStyle decides how the breaker and the remaining halves appear. The DeviceStatus is
 * built with an extra true argument, as it also is for DrawoutContact.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Выкатной выключатель
/// </summary>
public class DrawoutBreaker: Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    public override int Height => 48;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    #region "Props"
    
    public byte DefaultState { get; set; }
    #endregion

    public override void Paint(SKCanvas canvas)
    {
        var status = new DeviceStatus(Scene, MainTmStatus, Bindings, DefaultState, true);
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.Style = SKPaintStyle.Stroke;
            UpdatePaintWeight(paint);

            // Checkup and maintenance share this path. Only the first halves are drawn for every
            // style, and the switch adds the rest.
            if (status.IsDrawoutUnderCheckup || status.IsDrawoutUnderMaintenance)
            {
                Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);
                switch (Scene.SchemeSettings.SchemeDrawoutStyle)
                {
                    // Special style draws the breaker in place with leads to ±16 and the special
                    // second halves for both states. Only checkup adds the extra marker at (8,-6).
                    case SettingsSchemeDrawoutStyle.Special:
                        PaintBreaker(canvas, Color);
                        canvas.DrawLine(0, -8, 0, -16, paint);
                        Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.SpecialLastHalf, paint);
                        canvas.DrawLine(0, 8, 0, 16, paint);
                        Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.SpecialLastHalf, paint);
                        if (status.IsDrawoutUnderCheckup)
                        {
                            Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -6, paint);
                        }
                        break;
                    case SettingsSchemeDrawoutStyle.Ours:
                    case SettingsSchemeDrawoutStyle.Raldeza:
                        if (status.IsDrawoutUnderMaintenance)
                        {
                            // The Translate shifts everything drawn after it in this branch 5
                            // units sideways. The breaker and second halves appear moved out,
                            // while the first halves drawn earlier stay put.
                            canvas.Translate(5, 0);
                            PaintBreaker(canvas, Color);
                            canvas.DrawLine(0, -8, 0, -19, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.LastHalf, paint);
                            canvas.DrawLine(0, 8, 0, 19, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.LastHalf, paint);
                        }
                        else if (status.IsDrawoutUnderCheckup)
                        {
                            PaintBreaker(canvas, Color);
                            // Checkup keeps the breaker in place but with shorter leads to ±14 and
                            // reversed second halves.
                            canvas.DrawLine(0, -8, 0, -14, paint);
                            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.ReversedLastHalf, paint);
                            canvas.DrawLine(0, 8, 0, 14, paint);
                            Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.ReversedLastHalf, paint);
                        }
                        break;
                    // Other styles draw only the first halves for maintenance. For checkup they
                    // add the breaker painted in white.
                    default:
                        if (status.IsDrawoutUnderCheckup)
                        {
                            PaintBreaker(canvas, SKColors.White);
                        }
                        break;
                }
            }
            else
            {
                PaintBreaker(canvas, Color);
                canvas.DrawLine(0, -8, 0, -19, paint);
                Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
                canvas.DrawLine(0, 8, 0, 19, paint);
                Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
            }
        }
    }

    /// <summary>
    /// Builds a fresh Breaker on every call that copies this element's scene, status, default
    /// state, rotation, scale and bindings, then lets it paint at the current canvas origin. This
    /// reuses the Breaker's own state drawing, with the color argument replacing the element
    /// colour.
    /// </summary>
    private void PaintBreaker(SKCanvas canvas, SKColor color)
    {
        var breaker = new Breaker
        {
            Scene = Scene,
            Color = color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            DefaultState = DefaultState,
            RotateAngle = RotateAngle,
            ScalePower = ScalePower
        };
        Bindings.ForEach(b => { breaker.AddBinding(b); });
        breaker.Paint(canvas);
    }
}
