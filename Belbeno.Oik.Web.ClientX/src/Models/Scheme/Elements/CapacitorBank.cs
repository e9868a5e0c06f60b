/*
 * Draws a rotatable capacitor bank symbol: a lead from the top edge to a triangle with apex (0,-8)
 * and base at y=12, with two short plates inside it.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class CapacitorBank : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 24;

    public override int Height => 32;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var path = new SKPath();
        using var paint = new SKPaint();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        path.MoveTo(0, -16);
        path.LineTo(0, -8);
        path.LineTo(-12, 12);
        path.LineTo(12, 12);
        path.LineTo(0, -8);
        canvas.DrawPath(path, paint);

        // The 8-unit plates at y=8 and y=4 fit inside the triangle, whose half-width there is 9.6
        // and 7.2.
        canvas.DrawLine(-4, 8, 4, 8, paint);
        canvas.DrawLine(-4, 4, 4, 4, paint);
    }
}
