/*
 * Paints the sphere discharger as two circles of radius 2 centred at y -4 and y 4. Each circle
 * spans 2 units either side of its centre, so its edge at ±6 meets the short lead running out to
 * ±8.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Разрядник шаровой
/// </summary>
public class DischargerSphere: Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 4;
    public override int Height => 16;
    
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using (var paint = new SKPaint())
        {
            paint.Color = Color;
            paint.IsStroke = true;
            UpdatePaintWeight(paint);

            canvas.DrawCircle(0,-4, 2, paint);
            canvas.DrawCircle(0, 4, 2, paint);
            canvas.DrawLine(0, -8, 0, -6, paint);
            canvas.DrawLine(0, 8, 0, 6, paint);
        }
    }
}
