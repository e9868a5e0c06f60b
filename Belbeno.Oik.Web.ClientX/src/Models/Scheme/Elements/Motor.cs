/*
 * Strokes a radius-8 circle in the element color with an M-shaped zigzag inside, running from (-3,
 * 3) up to (-3, -3), down to (0, 2), up to (3, -3) and down to (3, 3). A lead from (0, -8) to (0,
 * -10) leaves the top of the circle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Motor : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint p = new();
        using SKPath path = new();
        p.Color = Color;
        p.IsStroke = true;
        UpdatePaintWeight(p);
        canvas.DrawCircle(0, 0, 8, p);
        path.MoveTo(0 - 3, 0 + 3);
        path.LineTo(0 - 3, 0 - 3);
        path.LineTo(0, 0 + 2);
        path.LineTo(0 + 3, 0 - 3);
        path.LineTo(0 + 3, 0 + 3);
        path.MoveTo(0, 0 - 8);
        path.LineTo(0, 0 - 10);
        canvas.DrawPath(path, p);
    }
}
