/*
 * Strokes a diamond with vertices (0, ±6) and (±6, 0) and leads from its top and bottom vertices
 * out to y = ±8. A third lead goes from the left vertex to (-8, 0). That side lead makes the shape
 * asymmetric, and IsMirrorEnabled is true here.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MuftLineBranch : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 12;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        using SKPath path = new();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        path.MoveTo(0, 0 - 8);
        path.LineTo(0, 0 - 6);
        path.LineTo(0 + 6, 0);
        path.LineTo(0, 0 + 6);
        path.LineTo(0 - 6, 0);
        path.LineTo(0, 0 - 6);
        path.MoveTo(0, 0 + 6);
        path.LineTo(0, 0 + 8);
        path.MoveTo(0 - 6, 0);
        path.LineTo(0 - 8, 0);
        canvas.DrawPath(path, paint);
    }
}
