/*
 * Strokes a body rectangle from Draw.DrawRectInCenter with leads from y = ±16 in to y = ±10. A
 * bent slash shares the same path: it starts at (-8, 14), rises to (-8, 10), then crosses the body
 * diagonally to (8, -10).
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class OvervoltageSuppressor : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 16;
    public override int Height => 32;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => true;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        using SKPath path = new();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        Draw.DrawRectInCenter(canvas, 4, 10, paint);
        path.MoveTo(0, 0 - 16);
        path.LineTo(0, 0 - 10);
        path.MoveTo(0, 0 + 16);
        path.LineTo(0, 0 + 10);
        path.MoveTo(0 - 8, 0 + 14);
        path.LineTo(0 - 8, 0 + 10);
        path.LineTo(0 + 8, 0 - 10);
        canvas.DrawPath(path, paint);
    }
}
