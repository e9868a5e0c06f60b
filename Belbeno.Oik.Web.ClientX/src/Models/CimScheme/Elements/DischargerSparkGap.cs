/*
 * Draws a spark-gap discharger as a single discharger gap at the origin, in a 6 by 16 box that can
 * be rotated but not mirrored.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerSparkGap : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 6;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false; 

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        Draw.DrawDischargerGap(canvas, 0f, 0f, paint);
    }
}
