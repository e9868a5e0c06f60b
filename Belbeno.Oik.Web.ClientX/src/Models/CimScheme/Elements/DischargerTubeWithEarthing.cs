/*
 * Draws a tube discharger with earthing, 16 by 52. It has gaps at y -8 and 8 and a rectangle from
 * (-4, 0) to (4, 16). A lead from y 16 to 20 ends in the earth symbol drawn at y 20.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerTubeWithEarthing : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;

    public override int Height => 52;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false; 

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        Draw.DrawDischargerGap(canvas, 0f, -8f, paint);
        Draw.DrawDischargerGap(canvas, 0f, 8f, paint);
        Draw.DrawRectWithCoords(canvas, -4f, 0f, 4f, 16f, paint);
        canvas.DrawLine(0f, 16f, 0f, 20f, paint);

        Draw.DrawEarth(canvas, 0f, 20f, paint);
    }
}
