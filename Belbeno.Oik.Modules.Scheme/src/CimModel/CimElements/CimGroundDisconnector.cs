/*
 * Draws a grounding disconnector in stroke: a horizontal lead runs from the origin to x 12 and
 * ends in a vertical bar from y -10 to 10. Paint then adds a marker chosen from a device status
 * built from MainTmStatus and IsNormalOpen. PaintSimple draws only the lead and the bar.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimModel.CimElements;

/// <summary>
/// Не надо ругаться :) - это заземлитель.
/// </summary>
public class CimGroundDisconnector : CimElement, ICimXyElement, ICimDeviceElement, ICimDependableOnTopologyElement
{
    private const float WidthRadius = 12f; 
    private const float HeightRadius = 10f; 
    private const float EarthPadding = 4f;
    private const float UnreliablePadding = 2f;
    private const float UnreliableRadius = 5f;
        
    public override Tm.Interfaces.CimClassId ClassId => Tm.Interfaces.CimClassId.CimGroundDisconnector;

    public bool IsNormalOpen { get; set; }
        

    public override int Width => 24;

    public override int Height => 20;

    public override void Paint(SKCanvas canvas)
    {
        var deviceStatus = new CimDeviceStatus(MainTmStatus, IsNormalOpen, false);
            
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        canvas.DrawLine(0, 0, WidthRadius, 0, paint);
        canvas.DrawLine(WidthRadius, -10, WidthRadius, HeightRadius, paint);

        // The checks run in the order intermediate, unreliable, on, and the first one that holds
        // wins. An off device gets no marker beyond the bar.
        if (deviceStatus.IsIntermediate)
        {
            // Intermediate: an X spanning x 14 to 24 and y -5 to 5, that is, from 12 plus the
            // 2-unit padding to 12 plus 10 plus 2.
            canvas.DrawLine(+WidthRadius + UnreliablePadding, -UnreliableRadius,
                WidthRadius + UnreliableRadius * 2 + UnreliablePadding, UnreliableRadius, paint); 
            canvas.DrawLine(+WidthRadius + UnreliablePadding, UnreliableRadius,
                WidthRadius + UnreliableRadius * 2 + UnreliablePadding, -UnreliableRadius, paint); 
        }
        else if (deviceStatus.IsUnreliable)
        {
            // Unreliable: the same X shifted one unit left, spanning x 13 to 23.
            canvas.DrawLine(+WidthRadius + UnreliablePadding - 1, -UnreliableRadius,
                WidthRadius + UnreliableRadius * 2 + UnreliablePadding - 1, UnreliableRadius, paint); 
            canvas.DrawLine(+WidthRadius + UnreliablePadding - 1, UnreliableRadius,
                WidthRadius + UnreliableRadius * 2 + UnreliablePadding - 1, -UnreliableRadius, paint); 
        }
        else if (deviceStatus.IsOn)
        {
            // On: two parallel strokes to the right of the bar, one at x 16 from y -6 to 6 and a
            // shorter one at x 20 from y -2 to 2.
            canvas.DrawLine(+WidthRadius + EarthPadding, -EarthPadding - 2,
                +WidthRadius + EarthPadding, EarthPadding + 2, paint);

            canvas.DrawLine(+WidthRadius + EarthPadding + 4, -EarthPadding + 2,
                +WidthRadius + EarthPadding + 4, EarthPadding - 2, paint);
        }
    }

    public override void PaintSimple(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.Style = SKPaintStyle.Stroke;

        canvas.DrawLine(0, 0, WidthRadius, 0, paint);
        canvas.DrawLine(WidthRadius, -10, WidthRadius, HeightRadius, paint);
    }
}
