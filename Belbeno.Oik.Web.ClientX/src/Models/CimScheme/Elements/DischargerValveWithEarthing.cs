/*
 * Draws a valve discharger with earthing, 16 by 52. It is a centred 4 by 10 rectangle crossed by
 * an arrowed gap and two bars, with leads from y -16 to -10 and from 10 to 20, and the earth at y
 * 20.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerValveWithEarthing : Element, IXyElement, IDependableOnTopologyElement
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
        canvas.DrawLine(0f, -10f, 0f, 10f / 3f, paint);

        Draw.DrawDischargerGapArrowDown(canvas, 0f, 10f / 3f, paint);
        canvas.DrawLine(-4f, 10f / 3f, 4f, 10f / 3f, paint);
        // The bars sit at thirds of 10. 10f / 3 is about 3.33, and 10f * 2 / 3 is 20f / 3, about
        // 6.67, since the float operand makes the whole expression float.
        canvas.DrawLine(-4f, 10f * 2 / 3, 4f, 10f * 2 / 3, paint);
        canvas.DrawLine(0f, -16f, 0f, -10f, paint);
        canvas.DrawLine(0f, 16f, 0f, 10f, paint);
        canvas.DrawLine(0f, 16f, 0f, 20f, paint);

        Draw.DrawEarth(canvas, 0f, 20f, paint);
    }
}
