/*
 * Draws a rotatable, mirrorable current transformer: a radius-4 circle with vertical leads out to
 * y=±8, and two short stubs on its right side at y=±2.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class CurrentTransformer : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 16;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        canvas.DrawCircle(0, 0, 4, paint);
        canvas.DrawLine(0, -4, 0, -8, paint);
        canvas.DrawLine(0, 4, 0, 8, paint);
        // The stubs point only to the right, which makes them the symbol's only asymmetric part.
        canvas.DrawLine(4, -2, 7, -2, paint);
        canvas.DrawLine(4, 2, 7, 2, paint);
    }
}
