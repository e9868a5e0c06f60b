/*
 * Draws a draw-out breaker: a 48-high cell with drawout contacts at y = ±24 and a Breaker symbol
 * in the middle. Unless the DeviceStatus reports drawout checkup or maintenance, full contacts are
 * joined to the breaker by lines from ±8 to ±19. Otherwise only the first contact halves are drawn
 * up front, and the scheme's drawout style decides the rest. The inner symbol is a temporary
 * Breaker built on each paint from this element's properties and bindings.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class DrawoutBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
{
    public override int Width
    {
        get { return 16; }
    }

    public override int Height
    {
        get { return 48; }
    }

    public override bool IsRotateEnabled
    {
        get { return true; }
    }

    public override bool IsMirrorEnabled
    {
        get { return false; }
    }

    public bool IsOnByDefault { get; set; }


    public override void Paint(SKCanvas canvas)
    {
        // Unlike the plain switching elements, this passes an extra true argument; the drawout
        // flags below are read from this status.
        var deviceStatus = new DeviceStatus(Scene, MainTmStatus, Bindings, IsOnByDefault, true);
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;
        
        UpdatePaintWeight(paint);
        if (deviceStatus.IsDrawoutUnderCheckup || deviceStatus.IsDrawoutUnderMaintenance)
        {
            // first half of the upper drawout contacts
            Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.FirstHalf, paint);
            // first half of the lower drawout contacts
            Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.FirstHalf, paint);
            
            // take into account scheme settings
            switch (Scene.SchemeSettings.SchemeDrawoutStyle)
            {
                // Draws the same figure for checkup and maintenance: lines to ±16 and
                // SpecialLastHalf contacts. The special marker at (8,-6) is added only under
                // checkup.
                case SettingsSchemeDrawoutStyle.RaldezaElrelio:
                    PaintBreaker(canvas, Color);
                    canvas.DrawLine(0, -8, 0, -16, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.SpecialLastHalf, paint);
                    canvas.DrawLine(0, 8, 0, 16, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.SpecialLastHalf, paint);
                    if (deviceStatus.IsDrawoutUnderCheckup)
                    {
                        Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -6, paint);
                    }
                    break;
                // Guarded cases are tried in order, so with both drawout flags set these styles
                // take this branch. The translation shifts the breaker and second contact halves 5
                // units right of the first halves already drawn at x = 0.
                case SettingsSchemeDrawoutStyle.SubstationsQuaridor or SettingsSchemeDrawoutStyle.SubstationsRza 
                    when deviceStatus.IsDrawoutUnderMaintenance:
                {
                    // relocate
                    canvas.Translate(5, 0);

                    // draw bold cell
                    PaintBreaker(canvas, Color);

                    // second half of the upper drawout contacts
                    canvas.DrawLine(0, -8, 0, -19, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.LastHalf, paint);

                    //second half of the lower drawout contacts
                    canvas.DrawLine(0, 8, 0, 19, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.LastHalf, paint);
                    
                    break;
                }
                // Checkup keeps the breaker in place and uses shorter lines (±8 to ±14) with
                // ReversedLastHalf contacts.
                case SettingsSchemeDrawoutStyle.SubstationsQuaridor or SettingsSchemeDrawoutStyle.SubstationsRza 
                    when deviceStatus.IsDrawoutUnderCheckup:
                    PaintBreaker(canvas, Color);

                    // second half of the upper drawout contacts
                    canvas.DrawLine(0, -8, 0, -14, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.ReversedLastHalf, paint);

                    //second half of the lower drawout contacts
                    canvas.DrawLine(0, 8, 0, 14, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.ReversedLastHalf, paint);
                    break;
                case SettingsSchemeDrawoutStyle.SubstationsQuaridor or SettingsSchemeDrawoutStyle.SubstationsRza:
                    break;
                // Under checkup the breaker is drawn white. Under maintenance only the first
                // contact halves remain.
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
            // second half of the upper drawout contacts
            PaintBreaker(canvas, Color);
            canvas.DrawLine(0, -8, 0, -19, paint);
            Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);

            //second half of the lower drawout contacts
            canvas.DrawLine(0, 8, 0, 19, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
        }
    }

    /// <summary>
    /// Shares this element's Scene, telemetry status, bindings, rotation and scale so its state and
    /// orientation match. Only Color can differ, since the default drawout style passes white.
    /// </summary>
    private void PaintBreaker(SKCanvas canvas, SKColor color)
    {
        // draw internals
        var breaker = new Breaker {Scene = Scene, Color = color, ColorDefault = ColorDefault, MainTmStatus = MainTmStatus, IsOnByDefault = IsOnByDefault, RotateAngle = RotateAngle, Scale = Scale};
        Bindings.ForEach(b =>
        {
            breaker.AddBinding(b);
        });
        breaker.Paint(canvas);
    }
    
}
