/*
 * Strokes a downward-pointing triangle with top corners (±14, -14) and apex (0, 14) inside the
 * 32-by-32 box. It adds a lead from the middle of the top edge at (0, -14) up to (0, -21), started
 * as a separate contour by MoveTo.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class Mtp : Element, IXyElement, IDependableOnTopologyElement {
    public override int Width => 32;
    public override int Height => 32;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPath path = new();
        using SKPaint paint = new();
        paint.Color = Color;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        path.MoveTo(0 - 14, 0 - 14);
        path.LineTo(0, 0 + 14);
        path.LineTo(0 + 14, 0 - 14);
        path.Close();
        path.MoveTo(0, 0 - 14);
        path.LineTo(0, 0 - 21);
        canvas.DrawPath(path, paint);
    }
}
