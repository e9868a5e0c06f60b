/*
 * Draws a capacitor bank. A lead runs from the top edge at (0,-16) to an apex at (0,-8), and a
 * triangle goes down to (±12,12) and returns to the apex without Close. Two short plates inside it
 * are drawn separately at y=4 and y=8.
 */
using SkiaSharp;
namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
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

        canvas.DrawLine(-4, 8, 4, 8, paint);
        canvas.DrawLine(-4, 4, 4, 4, paint);
    }
}
