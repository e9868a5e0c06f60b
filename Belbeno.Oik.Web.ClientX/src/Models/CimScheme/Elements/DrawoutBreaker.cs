/*
 * Draws a withdrawable breaker, 16 by 48, as a breaker symbol between two drawout contacts at y
 * -24 and 24. Its DeviceStatus is built with true as the last argument. In normal service the
 * breaker is joined to full contacts by leads from ±8 to ±19. Under checkup or maintenance only
 * the contacts' first halves are fixed, and the scheme's drawout style decides where the breaker
 * and the rest of each contact go.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DrawoutBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width => 16; 

    public override int Height => 48; 

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public bool IsOnByDefault { get; set; }

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);

        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        UpdatePaintWeight(paint);

        // Checkup and maintenance share the fixed first halves; the styles differ only in what
        // follows.
        if (deviceStatus.IsDrawoutUnderCheckup || deviceStatus.IsDrawoutUnderMaintenance)
        {
            Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.FirstHalf, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.FirstHalf, paint);

            switch (Scene.SchemeSettings.SchemeDrawoutStyle)
            {
                // Special: the breaker stays on the axis, leads shorten to ±16 and a special last
                // half is used. Checkup also adds its mark at (8, -6).
                case SettingsSchemeDrawoutStyle.Special:
                    PaintBreaker(canvas, Color);
                    canvas.DrawLine(0, -8, 0, -16, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.SpecialLastHalf, paint);
                    canvas.DrawLine(0, 8, 0, 16, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.SpecialLastHalf, paint);

                    if (deviceStatus.IsDrawoutUnderCheckup)
                    {
                        Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -6, paint);
                    }
                    break;

                case SettingsSchemeDrawoutStyle.ClassicPlus:
                case SettingsSchemeDrawoutStyle.ClassicMinus:
                    if (deviceStatus.IsDrawoutUnderMaintenance)
                    {
                        // Translate(5, 0) moves everything drawn after it, the breaker, both leads
                        // and both last halves, 5 units sideways. It is not undone in this method.
                        canvas.Translate(5, 0);
                        PaintBreaker(canvas, Color);
                        canvas.DrawLine(0, -8, 0, -19, paint);
                        Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.LastHalf, paint);
                        canvas.DrawLine(0, 8, 0, 19, paint);
                        Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.LastHalf, paint);
                    }
                    else if (deviceStatus.IsDrawoutUnderCheckup)
                    {
                        // Checkup keeps the breaker on the axis, with leads to ±14 and reversed
                        // last halves.
                        PaintBreaker(canvas, Color);
                        canvas.DrawLine(0, -8, 0, -14, paint);
                        Draw.DrawDrawoutContactUp(canvas, 0, -24, Util.DrawoutContactParts.ReversedLastHalf, paint);
                        canvas.DrawLine(0, 8, 0, 14, paint);
                        Draw.DrawDrawoutContactDown(canvas, 0, 24, Util.DrawoutContactParts.ReversedLastHalf, paint);
                    }
                    break;

                // Any other style: checkup draws only the breaker, in white rather than Color.
                // Maintenance draws nothing beyond the first halves.
                default:
                    if (deviceStatus.IsDrawoutUnderCheckup)
                    {
                        PaintBreaker(canvas, SKColors.White);
                    }
                    break;
            }
        }
        else
        {
            // Normal service: leads from ±8 to ±19 join the breaker to the contacts at ±24, drawn
            // with the overloads that take no part argument.
            PaintBreaker(canvas, Color);
            canvas.DrawLine(0, -8, 0, -19, paint);
            Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);
            canvas.DrawLine(0, 8, 0, 19, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
        }
    }

    /// <summary>
    /// Paints through a new Breaker built on each call. It copies scene, colours, main status,
    /// default state, rotation and scale, and adds each of this element's bindings. The color
    /// argument replaces Color, which lets the default drawout style draw it white.
    /// </summary>
    private void PaintBreaker(SKCanvas canvas, SKColor color)
    {
        var breaker = new Breaker
        {
            Scene = Scene,
            Color = color,
            ColorDefault = ColorDefault,
            MainTmStatus = MainTmStatus,
            IsOnByDefault = IsOnByDefault,
            RotateAngle = RotateAngle,
            Scale = Scale
        };
        Bindings.ForEach(b => breaker.AddBinding(b));
        breaker.Paint(canvas);
    }
}
