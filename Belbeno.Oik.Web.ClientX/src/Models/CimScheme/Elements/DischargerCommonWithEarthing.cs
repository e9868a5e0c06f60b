/*
 * Draws a discharger with an earth symbol in a 16 by 52 box. The symbol is a centred 4 by 10
 * rectangle and a gap with a downward arrow at the origin. Leads run from y -16 down to y 20,
 * where the earth symbol is drawn.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerCommonWithEarthing : Element, IXyElement, IDependableOnTopologyElement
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

        Draw.DrawRectInCenter(canvas, 4f, 10f, paint);
        canvas.DrawLine(0f, -10f, 0f, 0f, paint);

        Draw.DrawDischargerGapArrowDown(canvas, 0f, 0f, paint);
        canvas.DrawLine(0f, -16f, 0f, -10f, paint);
        canvas.DrawLine(0f, 16f, 0f, 10f, paint);
        canvas.DrawLine(0f, 16f, 0f, 20f, paint);

        Draw.DrawEarth(canvas, 0f, 20f, paint);
    }
}
