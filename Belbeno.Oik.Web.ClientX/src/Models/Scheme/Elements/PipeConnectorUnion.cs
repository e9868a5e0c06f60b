/*
 * Strokes one open path in Draw.ColorProcessDevice: a base line from x = -8 to 8 at y = 0 with
 * 4-unit arms rising to y = -4 at each end. The path is never closed, so no segment joins the arm
 * tops.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class PipeConnectorUnion : Element, IXyElement {
    public override int Width => 16;
    public override int Height => 5;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        using SKPath path = new();
        paint.Color = Draw.ColorProcessDevice;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        path.MoveTo(0 - 8, 0 - 4);
        path.LineTo(0 - 8, 0);
        path.LineTo(0 + 8, 0);
        path.LineTo(0 + 8, 0 - 4);
        canvas.DrawPath(path, paint);
    }
}
