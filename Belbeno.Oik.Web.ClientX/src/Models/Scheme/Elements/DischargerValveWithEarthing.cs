/*
 * Paints the valve discharger with an earth: a centred rectangle, a vertical lead into an arrowed
 * gap, two cross bars, and leads out to the top and to the earth symbol at y 20.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник вентильный с землёй
/// </summary>
public class DischargerValveWithEarthing: Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;
    public override int Height => 52;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            Draw.DrawRectInCenter(canvas, 4, 10, paint);
            canvas.DrawLine(0, -10,0, 3.3333333f, paint);
            
            // The arrowed gap sits at the same y as the first cross bar, so the lead from -10 ends
            // on both. The second bar at 6.6666665 is twice that offset.
            Draw.DrawDischargerGapArrowDown(canvas, 0, 3.33333333f, paint);
            canvas.DrawLine(-4, 3.3333333f, 4, 3.3333333f, paint);
            canvas.DrawLine(-4, 6.6666665f, 4, 6.6666665f, paint);
            canvas.DrawLine(0, -16, 0, -10, paint);

            canvas.DrawLine(0, 16, 0, 10, paint);
            
            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }    
}
