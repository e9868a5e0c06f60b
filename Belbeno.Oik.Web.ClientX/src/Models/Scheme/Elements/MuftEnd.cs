/*
 * Strokes a lead from (0, -8) down to a triangle with its apex at (0, -3) and its base from (5, 2)
 * to (-5, 2). A long tail runs from the base centre to (0, 16). Width 10 matches the base's ±5
 * span.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MuftEnd : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 10;
    public override int Height => 32;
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
        path.LineTo(0 + 5, 0 + 2);
        path.LineTo(0 - 5, 0 + 2);
        path.LineTo(0, 0 - 3);
        path.MoveTo(0, 0 + 2);
        path.LineTo(0, 0 + 16);
        canvas.DrawPath(path, paint);
    }
}
