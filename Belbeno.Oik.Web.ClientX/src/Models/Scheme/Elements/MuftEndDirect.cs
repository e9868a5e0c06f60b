/*
 * Strokes the MuftEnd shape fitted to a 16-unit Height. A lead runs from (0, -8) to a triangle
 * apex at (0, -3), the base runs from (5, 3) to (-5, 3), and a tail goes from the base centre to
 * (0, 8).
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MuftEndDirect : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 12;
    public override int Height => 16;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        using SKPath path = new();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        path.MoveTo(0, 0 - 8);
        path.LineTo(0, 0 - 3);
        path.LineTo(0 + 5, 0 + 3);
        path.LineTo(0 - 5, 0 + 3);
        path.LineTo(0, 0 - 3);
        path.MoveTo(0, 0 + 3);
        path.LineTo(0, 0 + 8);
        canvas.DrawPath(path, paint);
    }
}
