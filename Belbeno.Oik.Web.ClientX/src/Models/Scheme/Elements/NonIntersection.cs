/*
 * Strokes a horizontal line from x = -8 to x = 8 with a half-circle bump over its middle.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class NonIntersection : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas) {
        using SKPaint p = new();
        p.Color = Color;
        p.IsStroke = true;
        UpdatePaintWeight(p);
        using SKPath path = new();
        path.MoveTo(0 - 8, 0);
        path.LineTo(0 - 3, 0);
        // The arc starts at -180 degrees, the left point, and sweeps +180 to 0. On SkiaSharp's
        // y-down canvas this makes the bump rise toward negative y.
        path.ArcTo(Util.SquareInCenter(3), -180, 180, false);
        path.LineTo(0 + 8, 0);
        canvas.DrawPath(path, p);
    }
}
