/*
 * Paints the valve discharger as a gap at y -8 above a rectangle from (-4,0) to (4,12), with a
 * lead from 12 to 16 below it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник вентильный
/// </summary>
public class DischargerValve: Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 8;
    public override int Height => 32;
    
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
            Draw.DrawRectWithCoords(canvas, -4, 0, 4, 12, paint);
            // The two cross lines at y 4 and y 8 split the 12-unit rectangle into three equal
            // bands.
            canvas.DrawLine(-4, 4, 4, 4, paint);
            canvas.DrawLine(-4, 8, 4, 8, paint);
            canvas.DrawLine(0, 12, 0, 16, paint);
        }
    }
}
