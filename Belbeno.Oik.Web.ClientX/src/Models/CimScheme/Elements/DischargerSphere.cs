/*
 * Draws a sphere discharger, 4 by 16, as two small circles on the vertical axis with a lead from
 * each outer end.
 */
using SkiaSharp;


namespace Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;


public class DischargerSphere : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 4;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false; 

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // Circles of radius 2 at y -4 and 4 span -6 to -2 and 2 to 6, so the leads from ±8 end on
        // their outer edges.
        canvas.DrawCircle(0f, -4f, 2f, paint);
        canvas.DrawCircle(0f, 4f, 2f, paint);
        canvas.DrawLine(0f, -8f, 0f, -6f, paint);
        canvas.DrawLine(0f, 8f, 0f, 6f, paint);
    }
}
