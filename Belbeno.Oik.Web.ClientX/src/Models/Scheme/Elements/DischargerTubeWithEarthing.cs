/*
 * Paints the tubular discharger with an earth: two gaps at y -8 and y 8, a rectangle from (-4,0)
 * to (4,16), and an earth symbol hung from a lead ending at y 20.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник трубчатый и с землёй
/// </summary>
public class DischargerTubeWithEarthing: Element, IXyElement, IDependableOnTopologyElement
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

            Draw.DrawDischargerGap(canvas, 0, -8, paint);
            Draw.DrawDischargerGap(canvas, 0, 8, paint);
            // The rectangle's bottom edge at y 16 is where the earth lead starts, so the two
            // pieces join.
            Draw.DrawRectWithCoords(canvas, -4, 0, 4, 16, paint);
            
            canvas.DrawLine(0, 16, 0, 20, paint);
            Draw.DrawEarth(canvas, 0, 20, paint);
        }
    }
}
