/*
 * Strokes one horizontal line from x = -8 to 8 in Draw.ColorProcessDevice instead of the element's
 * Color. It implements only IXyElement.
 */
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme.Elements;

public class PipeConnector : Element, IXyElement {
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
    }
}
