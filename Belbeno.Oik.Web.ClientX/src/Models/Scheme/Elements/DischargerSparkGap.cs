/*
 * Paints the spark-gap discharger as a single discharger gap at the origin, using a stroke paint
 * in the element colour and weight; the element can be rotated but not mirrored.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

/// <summary>
/// Искровой разрядник
/// </summary>
public class DischargerSparkGap: Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 6;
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

            Draw.DrawDischargerGap(canvas, 0, 0, paint);
        }
    }
}
