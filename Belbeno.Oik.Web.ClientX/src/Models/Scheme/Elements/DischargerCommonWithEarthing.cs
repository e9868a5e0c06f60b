/*
 * Paints the general discharger with an earth: a centred rectangle, a gap with a downward arrow at
 * the origin, leads above and below, and an earth symbol attached at y 20.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник (общее обозначение) с землёй
/// </summary>
public class DischargerCommonWithEarthing: Element, IXyElement, IDependableOnTopologyElement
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
            canvas.DrawLine(0, -10, 0, 0, paint);
            
            Draw.DrawDischargerGapArrowDown(canvas, 0, 0, paint);
            canvas.DrawLine(0, -16, 0, -10, paint);

            // The lower lead is drawn in two pieces, 10 to 16 and then 16 to 20, so it ends
            // exactly where DrawEarth starts.
            canvas.DrawLine(0, 16, 0, 10, paint);
            
            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }    
}
