/*
 * Draws a draw-out disconnector: a 48-high cell with drawout contacts at y = ±24 and a
 * Disconnector symbol in the middle. Unless the DeviceStatus reports drawout checkup or
 * maintenance, full contacts are joined to the symbol by lines from ±8 to ±19. Otherwise only the
 * first contact halves are drawn up front, and the scheme's drawout style decides the rest. The
 * inner symbol is a temporary Disconnector painted in the scheme's disconnector style, so it
 * matches standalone disconnectors.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;

public class DrawoutDisconnector : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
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
                // SpecialLastHalf contacts. The checkup marker sits at (8,-8), two units higher
                // than in DrawoutBreaker.
                case SettingsSchemeDrawoutStyle.RaldezaElrelio:
                    PaintDisconnector(canvas, Color);
                    canvas.DrawLine(0, -8, 0, -16, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.SpecialLastHalf, paint);
                    canvas.DrawLine(0, 8, 0, 16, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.SpecialLastHalf, paint);
                    if (deviceStatus.IsDrawoutUnderCheckup)
                    {
                        Draw.DrawDrawoutUnderCheckupSpecial(canvas, 8, -8, paint);
                    }
                    break;
                // Guarded cases are tried in order, so with both drawout flags set these styles
                // take this branch. The translation shifts the disconnector and second contact
                // halves 5 units right of the first halves drawn at x = 0.
                case SettingsSchemeDrawoutStyle.SubstationsQuaridor or SettingsSchemeDrawoutStyle.SubstationsRza 
                    when deviceStatus.IsDrawoutUnderMaintenance:
                {
                    // relocate
                    canvas.Translate(5, 0);

                    // draw bold cell
                    PaintDisconnector(canvas, Color);

                    // second half of the upper drawout contacts
                    canvas.DrawLine(0, -8, 0, -19, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.LastHalf, paint);

                    //second half of the lower drawout contacts
                    canvas.DrawLine(0, 8, 0, 19, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.LastHalf, paint);
                    
                    break;
                }
                // Checkup keeps the disconnector in place and uses shorter lines (±8 to ±14) with
                // ReversedLastHalf contacts.
                case SettingsSchemeDrawoutStyle.SubstationsQuaridor or SettingsSchemeDrawoutStyle.SubstationsRza 
                    when deviceStatus.IsDrawoutUnderCheckup:
                    PaintDisconnector(canvas, Color);

                    // second half of the upper drawout contacts
                    canvas.DrawLine(0, -8, 0, -14, paint);
                    Draw.DrawDrawoutContactUp(canvas, 0, -24, DrawoutContactParts.ReversedLastHalf, paint);

                    //second half of the lower drawout contacts
                    canvas.DrawLine(0, 8, 0, 14, paint);
                    Draw.DrawDrawoutContactDown(canvas, 0, 24, DrawoutContactParts.ReversedLastHalf, paint);
                    break;
                case SettingsSchemeDrawoutStyle.SubstationsQuaridor or SettingsSchemeDrawoutStyle.SubstationsRza:
                    break;
                // Under checkup the disconnector is drawn white. Under maintenance only the first
                // contact halves remain.
                default:
                    if (deviceStatus.IsDrawoutUnderCheckup)
                    {
                        PaintDisconnector(canvas, SKColors.White);
                    }
                    break;
            }
        }
        else
        {
            // second half of the upper drawout contacts
            PaintDisconnector(canvas, Color);
            canvas.DrawLine(0, -8, 0, -19, paint);
            Draw.DrawDrawoutContactUp(canvas, 0, -24, paint);

            //second half of the lower drawout contacts
            canvas.DrawLine(0, 8, 0, 19, paint);
            Draw.DrawDrawoutContactDown(canvas, 0, 24, paint);
        }
    }

    /// <summary>
    /// Copies this element's Scene, telemetry status, bindings, rotation and scale so the inner
    /// status and orientation match. It then goes through PaintCertainStyle rather than Paint. Only
    /// Color can be overridden, to white in the default drawout style.
    /// </summary>
    private void PaintDisconnector(SKCanvas canvas, SKColor color)
    {
        // draw internals
        var disconnector = new Disconnector {Scene = Scene, Color = color, ColorDefault = ColorDefault, MainTmStatus = MainTmStatus, IsOnByDefault = IsOnByDefault, RotateAngle = RotateAngle, Scale = Scale};
        Bindings.ForEach(b =>
        {
            disconnector.AddBinding(b);
        });
        disconnector.PaintCertainStyle(canvas, DetectStyle());
    }
    
    /// <summary>
    /// Read per paint, the same lookup Disconnector does for itself.
    /// </summary>
    private SettingsSchemeDisconnectorStyle DetectStyle()
    {
        return Scene.SchemeSettings.SchemeDisconnectorStyle;
    }
}
