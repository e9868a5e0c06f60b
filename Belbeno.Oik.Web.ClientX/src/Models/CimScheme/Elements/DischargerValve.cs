/*
 * Draws a valve discharger, 8 by 32. A gap at y -8 sits above a rectangle from (-4, 0) to (4, 12),
 * which two cross lines at y 4 and 8 split into three bands. A lead then runs down to y 16.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerValve : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 8;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false; 

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        Draw.DrawDischargerGap(canvas, 0f, -8f, paint);
        Draw.DrawRectWithCoords(canvas, -4f, 0f, 4f, 12f, paint);
        canvas.DrawLine(-4f, 4f, 4f, 4f, paint);
        canvas.DrawLine(-4f, 8f, 4f, 8f, paint);
        canvas.DrawLine(0f, 12f, 0f, 16f, paint);
    }
}
