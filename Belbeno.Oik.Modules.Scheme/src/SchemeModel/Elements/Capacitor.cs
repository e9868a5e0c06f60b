/*
 * Draws a rotatable capacitor as one stroked path in the element colour, with plates spanning the
 * full 20 unit width and leads reaching the 16 unit box edges.
 */
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel.Elements;

/// <summary>
/// Two parallel plates 6 units apart, with leads to the box edges at y = -8 and y = 8.
/// </summary>
public class Capacitor : Element, IXyElement, IDependableOnTopologyElement
{
    public override int Width => 20;

    public override int Height => 16;

    public override bool IsRotateEnabled => true;

    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        using var path = new SKPath();

        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);

        // Each MoveTo starts a new subpath, so the four segments are stroked in one draw without
        // joining.
        path.MoveTo(-10, -3);
        path.LineTo(10, -3);

        path.MoveTo(-10, 3);
        path.LineTo(10, 3);

        path.MoveTo(0, -8);
        path.LineTo(0, -3);

        path.MoveTo(0, 8);
        path.LineTo(0, 3);

        canvas.DrawPath(path, paint);
    }
}
