/*
 * Strokes two parallel horizontal lines from x = -8 to 8, at y = 0 and y = -4, in
 * Draw.ColorProcessDevice rather than the element's Color. The 4-unit gap fits within the 5-unit
 * Height.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class PipeConnectorFlanged : Element, IXyElement {
    public override int Width => 16;
    public override int Height => 5;
    public override bool IsRotateEnabled => true;
    public override bool IsMirrorEnabled => false;

    public override void Paint(SKCanvas canvas) {
        using SKPaint paint = new();
        paint.Color = Draw.ColorProcessDevice;
        paint.IsStroke = true;
        UpdatePaintWeight(paint);
        canvas.DrawLine(0 - 8, 0, 0 + 8, 0, paint);
        canvas.DrawLine(0 - 8, 0 - 4, 0 + 8, 0 - 4, paint);
    }
}
