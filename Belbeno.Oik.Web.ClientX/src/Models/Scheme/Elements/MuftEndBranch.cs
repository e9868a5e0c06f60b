/*
 * Strokes a wide triangle with apex (0, -8) and a base from (-14, 4) to (14, 4), which spans the
 * 28-unit Width. Two short legs drop from the base at x = ±8 down to y = 8, and each starts with
 * its own MoveTo.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class MuftEndBranch : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 28;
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
        path.LineTo(0 + 14, 0 + 4);
        path.LineTo(0 - 14, 0 + 4);
        path.LineTo(0, 0 - 8);
        path.MoveTo(0 - 8, 0 + 4);
        path.LineTo(0 - 8, 0 + 8);
        path.MoveTo(0 + 8, 0 + 4);
        path.LineTo(0 + 8, 0 + 8);
        canvas.DrawPath(path, paint);
    }
}
