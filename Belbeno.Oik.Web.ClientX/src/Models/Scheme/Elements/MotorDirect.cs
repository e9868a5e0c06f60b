/*
 * Strokes a radius-8 circle with a bracket above and below it, mirrored about y = 0. Each bracket
 * runs at x = ±4 from y = ±7, just inside the circle, out to a bar at y = ±12. A lead then
 * continues from the bar to y = ±16, which are the ends of the 32-unit Height.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MotorDirect : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 32;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint p = new();
        using SKPath path = new();
        p.Color = Color;
        p.IsStroke = true;
        UpdatePaintWeight(p);
        canvas.DrawCircle(0, 0, 8, p);
        path.MoveTo(0 - 4, 0 - 7);
        path.LineTo(0 - 4, 0 - 12);
        path.LineTo(0 + 4, 0 - 12);
        path.LineTo(0 + 4, 0 - 7);
        path.MoveTo(0, 0 - 16);
        path.LineTo(0, 0 - 12);
        path.MoveTo(0 - 4, 0 + 7);
        path.LineTo(0 - 4, 0 + 12);
        path.LineTo(0 + 4, 0 + 12);
        path.LineTo(0 + 4, 0 + 7);
        path.MoveTo(0, 0 + 16);
        path.LineTo(0, 0 + 12);
        canvas.DrawPath(path, p);
    }
}
